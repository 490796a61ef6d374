// Stand-in for Android.Net.Uri and Android.Provider.Settings.System.
namespace Android.Net
{
    public class Uri
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Keeps null as given; Android's Uri.parse throws on null.
        /// </summary>
        public static Uri Parse(string uri) => new Uri(uri);

        public override string ToString() => _uri;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class System
        {
            public static Android.Net.Uri DefaultNotificationUri { get; } = Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }
}
