/*
 * Serves a quote program read from the embedded program.json, while the school list, registration
 * and read status go through WebApiService. Quotes unlock by program day taken from Settings:
 * calendar days for users who skipped registration, weekdays for registered ones. PreloadSchools
 * starts the school request without awaiting it, and GetSchools later awaits the stored task.
 * Register copies the server's profile id, start date and reminder time into Settings only on
 * success, and MarkQuoteAsRead keeps a per-day bit mask in Settings that it posts to the server
 * whenever it gains a bit.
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
    public class ProgramService : IProgramService
    {
        /// <summary>
        /// Created once per instance by the constructor and used for every remote call here.
        /// </summary>
        readonly WebApiService _webApiService;

        /// <summary>
        /// Static, so a request started by one instance's PreloadSchools is reused by any
        /// instance's GetSchools; stays null when no request was started.
        /// </summary>
        static Task<List<School>> _schools;

        /// <summary>
        /// Shared cache behind Program, filled on first access and kept for the life of the
        /// process.
        /// </summary>
        static Program _program;

        public static Program Program            
        {
            get 
            {
                // The first access blocks on Result until the embedded JSON is deserialized; later
                // accesses skip the resource entirely.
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
            get { return false; }
        }

        public ProgramService()
        {
            _webApiService = new WebApiService();
        }

        string Ellipsize(string text)
        {
            // Texts of at most 85 characters come back unchanged; longer ones are cut at the first
            // space at or after index 85 and get "…". A 120-character text whose first such space
            // is at index 90 keeps 90 characters. With no space there, the text is returned whole.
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
            // Requests schools only while the user is neither registered nor skipped. The task is
            // stored unawaited, so the request runs in the background until GetSchools needs it.
            if (Settings.UserId < 1 && !Settings.RegistrationSkipped)
                _schools = _webApiService.GetSchools();
        }

        int CalculateCurrentProgramDay()
        {
            // Stays 0 for a user who neither skipped nor registered, unlocking only quotes whose
            // Day is 0 or less.
            int day = 0;
            if (Settings.RegistrationSkipped)
            {
                // Calendar days, weekends included: a start 2 days 3 hours ago gives Days 2 and so
                // day 3.
                day = (DateTime.Now - Settings.StartDate).Days + 1;
            }
            else if (Settings.UserId > 0)
            {
                DateTime today = DateTime.Now;
                // Registered users count weekdays only: a Friday 09:00 start checked on Monday at
                // 10:00 counts Friday and Monday, giving 2. Each step keeps the start's time of
                // day, so today counts once that time has passed.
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
            // Keeps program.json order, on which the "last" lookups and the reverse listing rely.
            return Program.Quotes.Where(q => q.Day <= day).ToList();
        }

        Dictionary<int, List<Quote>> GetUnlockedQuotesByCategory()
        {
            return GetUnlockedQuotes().GroupBy(q => q.CategoryId).ToDictionary(g => g.Key, g => g.ToList());
        }

        public int GetLastUnlockedCategoryId()
        {
            // Last in file order among unlocked quotes, or 0 when none is unlocked.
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
            // First quote in file order still ahead of today, or null once all are unlocked.
            return Program.Quotes.FirstOrDefault(q => q.Day > day);
        }

        public void MarkQuoteAsRead(int day)
        {
            long status = Settings.QuotesStatus;
            // Day n sets bit n-1: day 1 gives 1 and day 3 gives 4, so marking days 1 and 3 leaves
            // 5. C# uses only the low six bits of a long shift count, so day 65 lands on bit 0
            // again.
            long newStatus = status | (1L << (day - 1));
            // Nothing is saved or sent when the bit was already set, or when the user only skipped
            // registration and so has no positive UserId.
            if (newStatus != status && Settings.UserId > 0)
            {
                Settings.QuotesStatus = newStatus;
                Status postStatus = new Status 
                { 
                    ProfileId = Settings.UserId, 
                    QuotesStatus = newStatus 
                };
                _webApiService.UpdateStatus(postStatus);
            }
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
                // One item per category in file order, enabled only when the category has an
                // unlocked quote.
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
                // Walks the unlocked quotes backwards, so the one last in file order is listed
                // first. The author lookup throws when a quote's AuthorId matches no author.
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
            schools.Add(new School { Id = 0, Name = Resources.NoSchool });
            return schools;
        }

        public async Task<List<School>> GetSchools()
        {
            var schools = GetDefaultSchools();            
            // Server schools follow the default entry, which stays first; without a preload only
            // the default is returned.
            if (_schools != null)
                schools.AddRange(await _schools);
            return schools;
        }

        public async Task<RegistrationResult> Register(RegistrationViewModel model)
        {
            var registration = new Registration 
            { 
                SchoolId = model.SchoolId, 
                UserType = model.UserType, 
                Name = model.Name, 
                Email = model.Email 
            };
            // On failure Settings stay untouched and the server's result is returned unchanged.
            var result = await _webApiService.Register(registration);
            if (result.Success)
            {
                Settings.SchoolId = model.SchoolId;
                Settings.UserType = (int)model.UserType;
                Settings.Name = model.Name;
                Settings.Email = model.Email;
                Settings.UserId = result.ProfileId;
                // The server's start date may lie in the future, in which case IsStarted stays
                // false until it passes.
                Settings.StartDate = result.ProgramStartDate;
                Settings.ReminderTime = result.ReminderTime;
                // Runs only after Settings hold the new start date and reminder time.
                DependencyService.Get<ILocalNotificationService>().ScheduleNotification();
            }
            return result;
        }

        public void SkipRegistration(RegistrationViewModel model)
        {
            Settings.RegistrationSkipped = true;
            DateTime startDate = DateTime.Today;
            // Picks the latest reminder time at or before now: with a 09:00 reminder, 08:00 gives
            // yesterday 09:00 and 10:00 gives today 09:00, so the program starts on day 1.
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
            // Being registered is not enough: the start date must also have been reached.
            return IsRegistered() && Settings.StartDate <= DateTime.Now;
        }
    }
}
