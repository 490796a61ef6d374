/*
 * Works out when the next quote reminder should fire and what it shows. If the user is not
 * registered or no quote is left to unlock, the notification comes back with no date, title or
 * text.
 */
using System;
using Xamarin.Forms;

namespace EvreNix.Mobile.Services
{
    public class Notification
    {
        public DateTime? DateTime { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }

	public class NotificationService
	{
		private readonly IProgramService _programService;

		public NotificationService()
		{
			_programService = new ProgramService();
		}

        public Notification GetNotification()
        {
            var notification = new Notification();
            if (_programService.IsRegistered())
            {
				var nextQuote = _programService.GetNextQuoteToUnlock();
    			if (nextQuote != null)
    			{
					// Starts from today at midnight, and moves to tomorrow once today's reminder
					// time has passed.
					var dateTime = DateTime.Now.Date;
					if (DateTime.Now.TimeOfDay > Helpers.Settings.ReminderTime.TimeOfDay)
					{
						dateTime = dateTime.AddDays(1);
					}

                    // For users with a server id who did not skip registration, weekend days move
                    // to Monday. For example, Friday 21:00 with a 20:00 reminder gives Saturday,
                    // which becomes Monday 20:00.
                    if (Helpers.Settings.UserId > 0 && !Helpers.Settings.RegistrationSkipped)
                    {
                        if (dateTime.DayOfWeek == DayOfWeek.Saturday)
                        {
                            dateTime = dateTime.AddDays(2);
                        }
                        else if (dateTime.DayOfWeek == DayOfWeek.Sunday)
                        {
                            dateTime = dateTime.AddDays(1);
                        }
                    }
                    dateTime = dateTime.Add(Helpers.Settings.ReminderTime.TimeOfDay); 
                    // A time before the program start date is replaced whole by that date.
                    if (dateTime < Helpers.Settings.StartDate)
                    {
                        dateTime = Helpers.Settings.StartDate;
                    }
                    notification.DateTime = dateTime;
					notification.Title = _programService.GetCategoryName(nextQuote.CategoryId);
    				notification.Text = nextQuote.Text;
                }
            }
            return notification;
		}
	}
}
