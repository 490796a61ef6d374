/*
 * Checks the program's rules directly, without the device. The service tests run the same
 * assertions on LocalProgramService and ProgramService in turn, so both must agree on days,
 * unlocking, menus and quote lists. The view model tests set properties and call Update. Each test
 * sets Settings first, mostly through SkippedOnDay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvreNix.DTO;
using EvreNix.Mobile;
using EvreNix.Mobile.Helpers;
using EvreNix.Mobile.Properties;
using EvreNix.Mobile.Services;
using EvreNix.Mobile.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace EvreNix.Tests
{
    /// <summary>
    /// The rules the jobs rest on, in both program services and the view models.
    /// </summary>
    public class RuleTests : TestApp
    {
        static IEnumerable<IProgramService> BothServices => new IProgramService[] { new LocalProgramService(), new ProgramService() };

        [Fact]
        public void ProgramDay_IsNoneBeforeJoining_CalendarDaysWhenSkipped_WeekdaysWhenRegistered()
        {
            foreach (var service in BothServices)
            {
                // Each pass moves to a fresh settings file, where both services report nothing
                // unlocked and day 1 next.
                Settings.FilePath += ".new";
                Assert.Equal((0, 0, 1), (service.GetLastUnlockedQuoteId(), service.GetLastUnlockedCategoryId(), service.GetNextQuoteToUnlock().Day));

                // Seven days from a minute after this time a week ago hold five weekdays.
                Settings.StartDate = DateTime.Now.AddDays(-7).AddMinutes(1);
                // A nonzero UserId counts weekdays only, so the five weekdays give quote 5.
                Settings.UserId = 3;
                Assert.Equal(5, service.GetLastUnlockedQuoteId());

                // A skipped registration counts calendar days, so the same start gives 7.
                Settings.UserId = 0;
                Settings.RegistrationSkipped = true;
                Assert.Equal(7, service.GetLastUnlockedQuoteId());
            }
        }

        [Fact]
        public void Unlocking_OpensTheChaptersWithAQuote_NextQuoteFollows_NewestFirst_TextCutAtTheFirstSpaceFrom85()
        {
            SkippedOnDay(5);
            foreach (var service in BothServices)
            {
                // On day 5 chapters 1 and 2 hold an unlocked quote; chapter 3 does not and lists
                // none.
                Assert.Equal(new[] { true, true, false }, service.GetMenuItems().Select(m => m.IsEnabled));
                // Quote 5 lies in chapter 2, and quote 6 is next.
                Assert.Equal((2, 5, 6), (service.GetLastUnlockedCategoryId(), service.GetLastUnlockedQuoteId(), service.GetNextQuoteToUnlock().Id));
                Assert.Empty(service.GetQuotesForCategory(3));

                var quotes = service.GetQuotesForCategory(1);
                // Chapter 1 comes newest first. Text is cut at the first space from index 85 and
                // gets an ellipsis: quote 3 is cut at 85, quote 1 at 90, and quote 2 stays whole.
                Assert.Equal(new[] { 3, 2, 1 }, quotes.Select(q => q.Id));
                Assert.Equal(quotes[0].FullText.Substring(0, 85) + "…", quotes[0].Text);
                Assert.Equal(quotes[1].FullText, quotes[1].Text);
                Assert.Equal(quotes[2].FullText.Substring(0, 90) + "…", quotes[2].Text);
            }
        }

        [Fact]
        public void RegistrationValidation_LocalNeedsAProgram_ASchoolNeedsNameEmailAndUserType_NoSchoolNeedsNothing()
        {
            // The local service's form needs only a chosen program; index 0 of the default schools
            // makes it valid.
            var local = new RegistrationViewModel(new LocalProgramService());
            Assert.False(local.IsValid);
            Assert.Equal(Resources.ErrorProgram, local.Errors);
            local.Schools = new LocalProgramService().GetDefaultSchools();
            local.SchoolIndex = 0;
            Assert.True(local.IsValid);

            var school = new RegistrationViewModel(new ProgramService());
            Assert.False(school.IsValid);
            Assert.Equal(Resources.ErrorSchool, school.Errors);
            // Index 1 chooses the school with Id 4, which requires the fields. A blank name and
            // the first e-mail give both errors, name first, joined by a newline.
            school.Schools = new List<School> { new School { Id = 0 }, new School { Id = 4 } };
            school.SchoolIndex = 1;
            school.Name = " ";
            school.Email = "ana@example";
            Assert.False(school.IsValid);
            Assert.Equal(Resources.ErrorName + Environment.NewLine + Resources.ErrorEmail, school.Errors);
            school.Name = "Ana";
            school.Email = "ana@example.com";
            // User type index 2 alone fails with ErrorUserType; index 1 passes.
            school.UserTypeIndex = 2;
            Assert.Equal(Resources.ErrorUserType, school.IsValid ? null : school.Errors);
            school.UserTypeIndex = 1;
            Assert.True(school.IsValid);

            // The school with Id 0 drops every requirement, even the name, and keeps the extra
            // fields folded.
            school.SchoolIndex = 0;
            school.Name = "";
            Assert.True(school.IsValid);
            Assert.False(school.IsExpanded);
        }

        [Fact]
        public void MenuSelection_IgnoresLockedChapters_HighlightsAndAnnouncesOne_UpdateKeepsTheChoiceUntilANewQuote()
        {
            SkippedOnDay(5);
            var menu = new MenuViewModel(new LocalProgramService());
            var patience = menu.SelectedMenuItem;
            // The menu opens on chapter 2, the last unlocked one.
            Assert.Equal(2, patience.CategoryId);
            var announced = 0;
            MessagingCenter.Subscribe<object, int>(this, App.CategoryChangedMsg, (sender, id) => announced = id);

            // Choosing locked chapter 3 is ignored: the selection stays and announced stays 0.
            menu.SelectedMenuItem = menu.MenuItems[2];
            Assert.Equal((patience, 0), (menu.SelectedMenuItem, announced));

            var courage = menu.MenuItems[0];
            // Choosing chapter 1 moves IsSelected, sends its id through CategoryChangedMsg and
            // highlights its title, while locked rows keep the disabled colour.
            menu.SelectedMenuItem = courage;
            Assert.Equal((true, false, 1), (courage.IsSelected, patience.IsSelected, announced));
            Assert.Equal(ResourceService.HighlightTextColor, courage.TitleColor);
            Assert.Equal(ResourceService.DisabledTextColor, menu.MenuItems[2].TitleColor);

            // Update keeps the user's choice until a new quote unlocks; day 7's quote moves it to
            // chapter 3.
            menu.Update();
            Assert.Equal(1, menu.SelectedMenuItem.CategoryId);
            SkippedOnDay(7);
            menu.Update();
            Assert.Equal(3, menu.SelectedMenuItem.CategoryId);
            // MessagingCenter is static, so the subscription must not outlive the test.
            MessagingCenter.Unsubscribe<object, int>(this, App.CategoryChangedMsg);
        }

        [Fact]
        public void CategoryUpdates_AddNewQuotesOnTopOfTheShownOnes_OrReplaceTheListForAnotherChapter()
        {
            var category = new CategoryViewModel(new LocalProgramService());
            Assert.Equal(0, category.Id);

            SkippedOnDay(2);
            category.Update();
            // Quote 2, shown on day 2, must stay the same object, now second under the new quote
            // 3.
            var shown = category.Quotes[0];
            SkippedOnDay(3);
            category.Update();
            Assert.Equal(new[] { 3, 2, 1 }, category.Quotes.Select(q => q.Id));
            Assert.Same(shown, category.Quotes[1]);

            SkippedOnDay(5);
            // Another chapter replaces the list with its unlocked quotes, 5 and 4, and its title.
            category.Update(2);
            Assert.Equal(new[] { 5, 4 }, category.Quotes.Select(q => q.Id));
            Assert.Equal("Patience", category.Title);
        }

        [Fact]
        public void Reminder_IsTomorrowOnceTodaysTimeHasPassed_OnAWeekdayForARegisteredUser_NeverBeforeTheStart_NoneUnregistered()
        {
            var notifications = new NotificationService();
            Assert.Null(notifications.GetNotification().DateTime);

            SkippedOnDay(1);
            // Skipped on day 1, today's midnight has passed, so the reminder falls at tomorrow's
            // midnight with the next quote.
            var notification = notifications.GetNotification();
            Assert.Equal((DateTime.Today.AddDays(1), "Courage", "You lose nothing by trying again."), (notification.DateTime.Value, notification.Title, notification.Text));

            Settings.RegistrationSkipped = false;
            Settings.UserId = 4;
            // For a registered user it moves to the next weekday: when tomorrow is a Saturday, to
            // Monday.
            var weekday = DateTime.Today.AddDays(1);
            while (weekday.DayOfWeek == DayOfWeek.Saturday || weekday.DayOfWeek == DayOfWeek.Sunday)
                weekday = weekday.AddDays(1);
            Assert.Equal(weekday, notifications.GetNotification().DateTime);

            // A start ten days ahead at hour 9 makes the start itself the reminder time.
            Settings.StartDate = DateTime.Today.AddDays(10).AddHours(9);
            Assert.Equal(Settings.StartDate, notifications.GetNotification().DateTime);
        }
    }
}
