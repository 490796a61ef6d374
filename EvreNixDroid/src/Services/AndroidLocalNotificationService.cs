using Android.Content;
using EvreNix.Droid.Services;
using EvreNix.Mobile.Services;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidLocalNotificationService))]

namespace EvreNix.Droid.Services
{
    /// <summary>
    /// Hands the scheduling to AlarmReceiver, which works out the next reminder and sets its alarm.
    /// </summary>
    public class AndroidLocalNotificationService : ILocalNotificationService
    {
        public void ScheduleNotification()
        {
            Application.Context.SendBroadcast(new Intent(Application.Context, typeof(AlarmReceiver)));
        }
    }
}
