// Stand-in for Android.App (Activity, Application, AlarmManager, NotificationManager,
// PendingIntent) and for the system side of the device that keeps alarms, notifications and the
// running activity (AndroidSystem, the stand-in's own).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class ActionBar
    {
        public bool IsShowing { get; private set; } = true;

        public void Hide() => IsShowing = false;
    }

    public class Activity : Context
    {
        public ActionBar ActionBar { get; } = new ActionBar();

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            AndroidSystem.Current.InForeground = false;
            return true;
        }
    }

    public enum AlarmType
    {
        Rtc = 1,
    }

    public class AlarmManager
    {
        public class Alarm
        {
            public long TriggerAtMillis { get; set; }
            public PendingIntent Operation { get; set; }
        }

        public List<Alarm> Alarms { get; } = new List<Alarm>();

        /// <summary>Replaces any alarm already set with the same pending intent.</summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Alarms.RemoveAll(a => a.Operation.Key == operation.Key);
            Alarms.Add(new Alarm { TriggerAtMillis = triggerAtMillis, Operation = operation });
        }

        /// <summary>Stand-in's own: fires the earliest alarm now, as if its time had come.</summary>
        public void FireNext()
        {
            var alarm = Alarms.OrderBy(a => a.TriggerAtMillis).FirstOrDefault();
            if (alarm == null)
                return;
            Alarms.Remove(alarm);
            alarm.Operation.Send();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
    }

    public class PendingIntent
    {
        readonly bool _activity;

        PendingIntent(bool activity, string key, Intent intent)
        {
            _activity = activity;
            Key = key;
            Intent = intent;
        }

        internal string Key { get; }
        public Intent Intent { get; }
        public bool Cancelled { get; private set; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        /// <summary>
        /// One pending intent a kind, request code and target; CancelCurrent cancels the earlier
        /// one, so whatever holds it no longer fires.
        /// </summary>
        static PendingIntent Get(bool activity, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var key = string.Join("|", activity, requestCode, intent.Action, intent.ComponentType);
            var pending = AndroidSystem.Current.PendingIntents;
            if (pending.TryGetValue(key, out var earlier))
            {
                if (!flags.HasFlag(PendingIntentFlags.CancelCurrent))
                    return earlier;
                earlier.Cancelled = true;
            }
            return pending[key] = new PendingIntent(activity, key, intent);
        }

        public void Send()
        {
            if (Cancelled)
                return;
            if (_activity)
                Application.Context.StartActivity(Intent);
            else
                Application.Context.SendBroadcast(Intent);
        }
    }

    public class Notification
    {
        public int SmallIcon { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public bool AutoCancel { get; set; }
        public Android.Net.Uri Sound { get; set; }
    }

    public class NotificationManager
    {
        public Dictionary<int, Notification> Active { get; } = new Dictionary<int, Notification>();

        public void Notify(int id, Notification notification) => Active[id] = notification;

        public void Cancel(int id) => Active.Remove(id);

        /// <summary>Stand-in's own: the user taps the posted notification.</summary>
        public void TapFirst()
        {
            var posted = Active.FirstOrDefault();
            if (posted.Value == null)
                return;
            if (posted.Value.AutoCancel)
                Cancel(posted.Key);
            posted.Value.ContentIntent?.Send();
        }
    }

    /// <summary>
    /// Stand-in's own: what Android's system keeps for the device (alarms, notifications, pending
    /// intents, the app's activity) and how it delivers intents. Boot starts a fresh one, as a
    /// restart of the phone does.
    /// </summary>
    public class AndroidSystem
    {
        public static AndroidSystem Current { get; private set; } = new AndroidSystem();

        public AlarmManager AlarmManager { get; } = new AlarmManager();
        public NotificationManager NotificationManager { get; } = new NotificationManager();
        internal Dictionary<string, PendingIntent> PendingIntents { get; } = new Dictionary<string, PendingIntent>();

        /// <summary>Intents that other apps handle: the share sheet, the browser.</summary>
        public List<Intent> ExternalIntents { get; } = new List<Intent>();

        public Activity Activity { get; private set; }
        public bool InForeground { get; internal set; }

        /// <summary>The installed app: its assembly, with its AndroidManifest.xml beside it.</summary>
        public static Assembly App { get; set; }

        /// <summary>A phone just switched on, with nothing running and nothing set.</summary>
        public static void PowerOn() => Current = new AndroidSystem();

        /// <summary>A restart: alarms, notifications and the running app are gone, then the
        /// receivers that ask for it hear BOOT_COMPLETED.</summary>
        public static void Boot()
        {
            PowerOn();
            Current.SendBroadcast(new Intent(Intent.ActionBootCompleted));
        }

        public void SendBroadcast(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                foreach (var receiver in Receivers(intent))
                    ((BroadcastReceiver)Activator.CreateInstance(receiver)).OnReceive(Application.Context, intent);
            });
        }

        /// <summary>
        /// An explicit intent goes to its class; an action goes to the receivers whose
        /// IntentFilter names it, BOOT_COMPLETED only where the manifest asks for its permission.
        /// </summary>
        IEnumerable<Type> Receivers(Intent intent)
        {
            if (intent.ComponentType != null)
                return new[] { intent.ComponentType };
            if (intent.Action == Intent.ActionBootCompleted &&
                !File.ReadAllText(Path.Combine(Path.GetDirectoryName(App.Location), "AndroidManifest.xml")).Contains("android.permission.RECEIVE_BOOT_COMPLETED"))
                return Enumerable.Empty<Type>();
            return App.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
        }

        public void StartActivity(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                ExternalIntents.Add(intent);
                return;
            }
            var launchMode = intent.ComponentType.GetCustomAttribute<ActivityAttribute>().LaunchMode;
            if (Activity != null && Activity.GetType() == intent.ComponentType && launchMode == LaunchMode.SingleTop)
            {
                BringToFront();
                Activity.OnNewIntent(intent);
                return;
            }
            Activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            InForeground = true;
            Activity.OnCreate(null);
            Activity.OnStart();
        }

        /// <summary>What the launcher does: a running app comes back to the front, else it starts.</summary>
        public void Launch(Type activity)
        {
            if (Activity != null && Activity.GetType() == activity)
                BringToFront();
            else
                StartActivity(new Intent(Application.Context, activity));
        }

        void BringToFront()
        {
            if (InForeground)
                return;
            InForeground = true;
            Activity.OnStart();
        }
    }
}
