// Stand-in for Android.Content (Context, Intent, BroadcastReceiver), Android.Content.PM,
// Android.Content.Res and Android.Util: what the app calls, no more.
using System;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case AlarmService: return AndroidSystem.Current.AlarmManager;
                case NotificationService: return AndroidSystem.Current.NotificationManager;
                // Any other name gives null in this stub, while Android also serves many other
                // system services by name.
                default: return null;
            }
        }

        public void SendBroadcast(Intent intent) => AndroidSystem.Current.SendBroadcast(intent);

        public void StartActivity(Intent intent) => AndroidSystem.Current.StartActivity(intent);
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        /// <summary>
        /// The context is ignored here; Android takes the package name from it for the intent's
        /// component.
        /// </summary>
        public Intent(Context context, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action, Android.Net.Uri data = null)
        {
            Action = action;
            Data = data;
        }

        /// <summary>The class the intent is addressed to, or null for an implicit intent.</summary>
        public Type ComponentType { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; private set; }

        /// <summary>
        /// Replaces the extras with the given bundle, keeping that object itself; Android's
        /// putExtras instead adds the bundle's entries to the existing extras.
        /// </summary>
        public Intent PutExtras(Bundle extras)
        {
            Extras = extras;
            return this;
        }

        public Intent PutExtra(string name, object value)
        {
            Extras = Extras ?? new Bundle();
            Extras.Put(name, value);
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple,
        SingleTop,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>The stand-in device's screen: 1080 x 1920 pixels at three pixels a layout unit.</summary>
    public class DisplayMetrics
    {
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
        public float Density { get; } = 3;
    }
}
