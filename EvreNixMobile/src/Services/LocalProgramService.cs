/*
 * Serves a quote program read from the embedded program.json entirely offline, unlocking quotes by
 * how many program days have passed since the start date held in Settings. Register and
 * SkipRegistration only write Settings and schedule the local notification, with no network call,
 * and MarkQuoteAsRead records nothing. Every query recomputes the current day, filters the cached
 * Program's quotes by it and groups them by category, so results move forward with the clock
 * without any refresh call. The school list is a single preloaded entry placed ahead of the
 * default entry.
 */
using EvreNix.DTO;
using EvreNix.Mobile.Helpers;
using EvreNix.Mobile.Properties;
using EvreNix.Mobile.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvreNix.Mobile.Services
{
    public class LocalProgramService : IProgramService
    {
        /// <summary>
        /// Static, so the list set by PreloadSchools is seen by every instance; while it is null,
        /// GetSchools returns only the default entry.
        /// </summary>
        static Task<List<School>> _schools;

        /// <summary>
        /// Shared cache behind Program, filled on first access and then kept for the life of the
        /// process.
        /// </summary>
        static Program _program;

        public static Program Program
        {
            get
            {
                // The first access blocks on Result until the embedded JSON is deserialized; later
                // accesses return the cached object without reading the resource again.
                return _program = _program ?? Task.Factory.StartNew<Program>(() =>
                {
                    using (Stream stream = ResourceService.Assembly.GetManifestResourceStream(ResourceService.CommonRoot + "program.json"))
                    using (StreamReader reader = new StreamReader(stream))
                    using (JsonReader jsonReader = new JsonTextReader(reader))
                        return JsonSerializer.Create().Deserialize<Program>(jsonReader);
                }).Result;
            }
        }

        public bool IsLocal
        {
            get { return true; }
        }

        public LocalProgramService()
        {
        }

        string Ellipsize(string text)
        {
            // Texts of at most 85 characters come back unchanged. Longer ones are cut at the first
            // space at or after index 85, so a 120-character text whose first such space is at
            // index 90 becomes its first 90 characters plus "…". With no space there, the full
            // text is returned.
            int maxCharacters = 85;
            if (text.Length <= maxCharacters)
                return text;
            int index = text.IndexOf(" ", maxCharacters);
            if (index >= 0)
                return text.Substring(0, index) + "…";
            return text;
        }

        public void PreloadSchools()
        {
            List<School> schools = new List<School>();
            // The entry uses int.MaxValue as its Id and is wrapped in an already completed task so
            // that GetSchools can await it like a real request.
            schools.Add(new School { Id = int.MaxValue, Name = Resources.Yes });
            _schools = Task.FromResult(schools);
        }

        int CalculateCurrentProgramDay()
        {
            // Stays 0 when the user neither skipped nor registered, which unlocks only quotes
            // whose Day is 0 or less.
            int day = 0;
            if (Settings.RegistrationSkipped)
            {
                // Counts calendar days, weekends included: a start 2 days 3 hours ago gives Days 2
                // and so day 3, and a start less than a day ago gives day 1.
                day = (DateTime.Now - Settings.StartDate).Days + 1;
            }
            else if (Settings.UserId > 0)
            {
                DateTime today = DateTime.Now;
                // Registered users count only weekdays from the start date through now. A Friday
                // 09:00 start checked on Monday at 10:00 counts Friday and Monday, giving 2. Each
                // step keeps the start's time of day, so today counts only once that time has
                // passed.
                for (DateTime dt = Settings.StartDate; dt <= today; dt = dt.AddDays(1))
                {
                    if (dt.DayOfWeek != DayOfWeek.Saturday && dt.DayOfWeek != DayOfWeek.Sunday)
                        day++;
                }
            }
            return day;
        }

        List<Quote> GetUnlockedQuotes()
        {
            var day = CalculateCurrentProgramDay();
            // Keeps program.json order, which the "last" lookups and the reverse listing below
            // depend on.
            return Program.Quotes.Where(q => q.Day <= day).ToList();
        }

        Dictionary<int, List<Quote>> GetUnlockedQuotesByCategory()
        {
            return GetUnlockedQuotes().GroupBy(q => q.CategoryId).ToDictionary(g => g.Key, g => g.ToList());
        }

        public int GetLastUnlockedCategoryId()
        {
            // "Last" means last in file order among unlocked quotes; the result is 0 when nothing
            // is unlocked.
            var quote = GetUnlockedQuotes().LastOrDefault();
            if (quote != null)
                return quote.CategoryId;
            return 0;
        }

        public int GetLastUnlockedQuoteId()
        {
            var quotes = GetUnlockedQuotes();
            if (quotes == null || quotes.Count == 0)
                return 0;
            return quotes.Last().Id;
        }

        public Quote GetNextQuoteToUnlock()
        {
            var day = CalculateCurrentProgramDay();
            // First quote in file order whose Day is still ahead, or null once every quote is
            // unlocked.
            return Program.Quotes.FirstOrDefault(q => q.Day > day);
        }

        public void MarkQuoteAsRead(int day)
        {
        }

        public string GetCategoryName(int categoryId)
        {
            // First throws if no category has this Id.
            return Program.Categories.First(c => c.Id == categoryId).Name;
        }

        public ObservableCollection<MenuItemViewModel> GetMenuItems()
        {
            var menuItems = new ObservableCollection<MenuItemViewModel>();
            var quotesByCategory = GetUnlockedQuotesByCategory();
            foreach (var category in Program.Categories)
            {
                // One item per category in file order, enabled only when at least one of its
                // quotes is unlocked.
                menuItems.Add(new MenuItemViewModel
                {
                    CategoryId = category.Id,
                    Title = category.Name,
                    IsEnabled = quotesByCategory.ContainsKey(category.Id)
                });
            }
            return menuItems;
        }

        public ObservableCollection<QuoteViewModel> GetQuotesForCategory(int categoryId)
        {
            var quoteViewModels = new ObservableCollection<QuoteViewModel>();
            var quotesByCategory = GetUnlockedQuotesByCategory();
            if (quotesByCategory.ContainsKey(categoryId))
            {
                var category = Program.Categories.First(c => c.Id == categoryId);
                // Walks the category's unlocked quotes backwards, so the one last in file order is
                // listed first. The author lookup throws if a quote's AuthorId matches no author.
                for (var i = (quotesByCategory[categoryId].Count - 1); i >= 0; i--)
                {
                    var quote = quotesByCategory[categoryId][i];
                    var author = Program.Authors.First(a => a.Id == quote.AuthorId);
                    quoteViewModels.Add(new QuoteViewModel(this)
                    {
                        Id = quote.Id,
                        Day = quote.Day,
                        Category = category.Name,
                        Author = author.Name,
                        Position = author.Position,
                        Title = quote.Title.ToUpper(),
                        Description = quote.Description,
                        CategoryTitle = category.Title.ToUpper(),
                        CategoryDescription = category.Text,
                        FullText = quote.Text,
                        ShortText = Ellipsize(quote.Text),
                        Text = Ellipsize(quote.Text),
                        ImageName = quote.Image,
                        Image = ResourceService.GetAuthorImage(quote.Image),
                        ShareName = quote.Share,
                    });
                }
            }
            return quoteViewModels;
        }

        public List<School> GetDefaultSchools()
        {
            var schools = new List<School>();
            schools.Add(new School { Id = 0, Name = Resources.No });
            return schools;
        }

        public async Task<List<School>> GetSchools()
        {
            var schools = GetDefaultSchools();
            if (_schools != null)
                // Gets inserted before the "No" option
                schools.InsertRange(0, await _schools);
            return schools;
        }

        public async Task<RegistrationResult> Register(RegistrationViewModel model)
        {
            // Completes synchronously; here registration never calls out and always reports
            // success.
            await Task.FromResult(0);
            // Any positive id counts as registered for IsRegistered and switches day counting to
            // weekdays only.
            Settings.UserId = int.MaxValue;
            System.DateTime startDate = new System.DateTime(2017, 8, 28, 0, 0, 0, DateTimeKind.Local);
            // The start is a fixed day at the user's reminder time of day, rather than a date
            // derived from now.
            Settings.StartDate = startDate + Settings.ReminderTime.TimeOfDay;
            DependencyService.Get<ILocalNotificationService>().ScheduleNotification();
            return new RegistrationResult { ProgramStartDate = Settings.StartDate, Success = true };
        }

        public void SkipRegistration(RegistrationViewModel model)
        {
            Settings.RegistrationSkipped = true;
            // Picks the latest reminder time at or before now: with a 09:00 reminder, 08:00 gives
            // yesterday 09:00 and 10:00 gives today 09:00, so the program is already on day 1.
            DateTime startDate = DateTime.Today;
            if (DateTime.Now.TimeOfDay < Settings.ReminderTime.TimeOfDay)
                startDate = startDate.AddDays(-1);
            Settings.StartDate = startDate + Settings.ReminderTime.TimeOfDay;
            DependencyService.Get<ILocalNotificationService>().ScheduleNotification();
        }

        public bool IsRegistered()
        {
            return Settings.UserId > 0 || Settings.RegistrationSkipped;
        }

        public bool IsStarted()
        {
            // A registered user whose start date still lies ahead is not started yet.
            return IsRegistered() && Settings.StartDate <= DateTime.Now;
        }
    }
}
