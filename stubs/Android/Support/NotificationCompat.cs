// Stand-in for Android.Support.V4.App.NotificationCompat: the builder the reminder uses.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }

            public Builder SetContentText(string text) { _notification.Text = text; return this; }

            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }

            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }

            public Builder SetSound(Android.Net.Uri sound) { _notification.Sound = sound; return this; }

            /// <summary>
            /// Returns one shared object on every call; Android's build makes a new Notification
            /// each time.
            /// </summary>
            public Notification Build() => _notification;
        }
    }
}
