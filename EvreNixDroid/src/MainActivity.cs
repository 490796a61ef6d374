/*
 * Hosts the Xamarin.Forms app on Android and drives a chain of scheduled local notifications.
 * MainActivity asks the shared notification service to schedule, loads the app, and keeps startup
 * at least two seconds long. When the device boots, AlarmReceiver reads the next notification and
 * sets an alarm that broadcasts its title and text to NotificationReceiver. NotificationReceiver
 * posts the notification under one fixed id, schedules again, and sends the quote-unlocked
 * message. MainActivity clears that notification whenever it starts.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using EvreNix.Droid.Services;
using EvreNix.Mobile;
using EvreNix.Mobile.Services;
using Android.Support.V4.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ILocalNotificationService = EvreNix.Mobile.Services.ILocalNotificationService;
using Notification = EvreNix.Mobile.Services.Notification;
using Application = Android.App.Application;

namespace EvreNix.Droid
{
	/// <summary>
	/// SingleTop means reopening the activity while it is on top calls OnNewIntent instead of
	/// creating a second instance.
	/// </summary>
	[Activity(Theme = "@style/QuaretroTheme", MainLauncher = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainActivity : FormsApplicationActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			var timeStart = DateTime.Now;
			base.OnCreate(bundle);
			global::Xamarin.Forms.Forms.Init(this, bundle);

            DependencyService.Get<ILocalNotificationService>().ScheduleNotification();
            LoadApplication(new App());

			// If setup took 0.5 s, the delay is 1.5 s and the UI thread blocks for that long. A
			// negative delay is skipped because Task.Delay throws on negative spans.
			var delay = timeStart.AddSeconds(2).Subtract(DateTime.Now);
			if (delay > TimeSpan.Zero)
			{
				Task.WaitAll(Task.Delay(delay));
			}
		}

		protected override void OnStart()
		{
            base.OnStart();
            ActionBar.Hide();
			// Lets the Forms side refresh each time the activity becomes visible, including after
			// a notification is tapped.
			MessagingCenter.Send<object>(this, App.QuoteUnlockedMsg);
            NotificationReceiver.DismissNotification();
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			// Passes the id of the last unlocked category so the Forms side can switch to it.
			MessagingCenter.Send<object, int>(this, App.CategoryChangedMsg, global::EvreNix.Mobile.App.ProgramService.GetLastUnlockedCategoryId());
		}

		public override void OnBackPressed()
        {
            // Sends the app to the background instead of finishing the activity, so the running
            // state is kept.
            MoveTaskToBack(true);
        }
    }

    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    public class AlarmReceiver : BroadcastReceiver
    {
        private NotificationService _notificationService;

        public AlarmReceiver()
        {
            _notificationService = new NotificationService();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Notification notification = _notificationService.GetNotification();
            // A notification without a time schedules no alarm.
            if (notification.DateTime != null)
            {
                long time = GetTime(notification.DateTime.Value);

                Bundle bundle = new Bundle();
                bundle.PutString("title", notification.Title);
                bundle.PutString("text", notification.Text);

                Intent alarmIntent = new Intent(Application.Context, typeof(NotificationReceiver));
                alarmIntent.PutExtras(bundle);

                // CancelCurrent with request code 0 replaces any earlier pending broadcast, so
                // only one alarm of this kind is pending.
                PendingIntent broadcast = PendingIntent.GetBroadcast(Application.Context, 0, alarmIntent, PendingIntentFlags.CancelCurrent);

                AlarmManager alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
                alarmManager.Set(AlarmType.Rtc, time, broadcast);
            }
        }

        private long GetTime(DateTime date)
        {
            // AlarmManager expects Unix epoch milliseconds. For example, 1970-01-01 00:00:01 UTC
            // gives 1000.
            DateTime javaBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(date.ToUniversalTime() - javaBase).TotalMilliseconds;
        }
    }

    [BroadcastReceiver(Enabled = true)]
    public class NotificationReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Using one shared id means each new notification replaces the last, and
        /// DismissNotification can cancel it.
        /// </summary>
        const int _notificationId = 1000;

        public override void OnReceive(Context context, Intent intent)
        {
            string title = intent.Extras.GetString("title");
            string text = intent.Extras.GetString("text");

            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 0, new Intent(Application.Context, typeof(MainActivity)), PendingIntentFlags.CancelCurrent);
            
            var notification = new NotificationCompat.Builder(Application.Context)
                .SetSmallIcon(Resource.Drawable.ic_stat_name)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true)
                .SetSound(Android.Provider.Settings.System.DefaultNotificationUri)
                .Build();

            var manager = (Android.App.NotificationManager) Application.Context.GetSystemService(Context.NotificationService);
            manager.Notify(_notificationId, notification);

            // Schedules the next notification from inside this one, so the chain keeps going
            // without the activity.
            new AndroidLocalNotificationService().ScheduleNotification();
            MessagingCenter.Send<object>(this, App.QuoteUnlockedMsg);
        }

        public static void DismissNotification()
        {
            var manager = (Android.App.NotificationManager) Application.Context.GetSystemService(Context.NotificationService);
            manager.Cancel(_notificationId);
        }
    }
}
