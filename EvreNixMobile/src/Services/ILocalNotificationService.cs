namespace EvreNix.Mobile.Services
{
    /// <summary>
    /// Schedules the daily reminder on the platform.
    /// </summary>
    public interface ILocalNotificationService
    {
        void ScheduleNotification();
    }
}
