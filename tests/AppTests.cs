/*
 * Runs the app's user journeys end to end. Each test writes Settings, builds a device with
 * NewDevice and sends text commands. It then checks the returned screen, the alarms and
 * notifications of AndroidSystem.Current, and Settings. Commands within a test build on each
 * other. After .new is appended to Settings.FilePath, the tests expect an unjoined user.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using EvreNix.Mobile.Helpers;
using EvreNix.Mobile.Services;
using Xunit;

namespace EvreNix.Tests
{
    /// <summary>
    /// The app's jobs from its start on the stand-in device, the way a user runs them.
    /// </summary>
    public class AppTests : TestApp
    {
        static AndroidSystem Phone => AndroidSystem.Current;

        [Fact]
        public void Launch_OpensTheStartPageOfTheUser_SchedulesTheReminder_HidesTheBar_ClearsTheReminderShown()
        {
            Assert.Contains("Are you a member?", NewDevice().Start());

            // A registered user whose start is three days ahead gets the welcome page, with the
            // start in long date form.
            Settings.UserId = 7;
            Settings.Name = "Ana";
            Settings.StartDate = DateTime.Now.AddDays(3);
            var landing = NewDevice().Start();
            Assert.Contains("Welcome, Ana!", landing);
            Assert.Contains(Settings.StartDate.ToString("D"), landing);

            // Unjoined and skipped on day 1, the launch opens chapter one, sets one alarm and
            // hides the action bar.
            Settings.UserId = 0;
            SkippedOnDay(1);
            var device = NewDevice();
            Assert.Contains("== COURAGE ==", device.Start());
            Assert.Single(Phone.AlarmManager.Alarms);
            Assert.False(Phone.Activity.ActionBar.IsShowing);
            // Screen lists all active notifications every time, so none after back and open means
            // opening the app removed it.
            Assert.Contains("notification: ", device.Do("alarm"));
            device.Do("back");
            Assert.DoesNotContain("notification: ", device.Do("open"));
        }

        [Fact]
        public void Registration_YesRegistersFromTheProgramStart_NoSkipsFromToday_NothingChosenShowsTheError()
        {
            var device = NewDevice();
            device.Start();
            // Screen prints each alert once, in the first screen after it appears.
            Assert.Contains("alert: Please choose your program. [OK]", device.Do("tap JOIN THE PROGRAM"));
            // Pick takes the picker whose title plus a space starts the rest; the remainder, Yes,
            // is the item.
            device.Do("pick Choose your program Yes");
            Assert.Contains("== TEAMWORK ==", device.Do("tap JOIN THE PROGRAM"));
            // Yes joins at once, with UserId int.MaxValue and the program's own start date rather
            // than today.
            Assert.Equal(int.MaxValue, Settings.UserId);
            Assert.Equal(new DateTime(2017, 8, 28), Settings.StartDate);

            Settings.FilePath += ".new";
            device = NewDevice();
            device.Start();
            device.Do("pick Choose your program No");
            Assert.Contains("== COURAGE ==", device.Do("tap JOIN THE PROGRAM"));
            Assert.True(Settings.RegistrationSkipped);
            Assert.Equal(DateTime.Today, Settings.StartDate);
        }

        [Fact]
        public void LandingPage_MovesOnToTheCategories_OnceAQuoteIsUnlocked()
        {
            // An hour before a registered start nothing is unlocked, so even an alarm keeps the
            // welcome page.
            Settings.UserId = 7;
            Settings.StartDate = DateTime.Now.AddHours(1);
            var device = NewDevice();
            Assert.Contains("Welcome, ", device.Start());
            Assert.Contains("Welcome, ", device.Do("alarm"));

            // Once the start lies a week back a quote is unlocked, and the next alarm moves the
            // app on to the PATIENCE chapter.
            Settings.StartDate = DateTime.Now.AddDays(-7);
            Assert.Contains("== PATIENCE ==", device.Do("alarm"));
        }

        [Fact]
        public void CategoryScreen_ShowsTheChapterNewestFirst_UnfoldsAndFoldsAQuote_HeaderOpensTheMenu()
        {
            // On day 3 the three author rows of chapter one must appear newest quote first.
            SkippedOnDay(3);
            var device = NewDevice();
            var screen = device.Start();
            Assert.True(screen.IndexOf("- Eva Stone | Club president") < screen.IndexOf("- Marco Lind") && screen.IndexOf("- Marco Lind") < screen.IndexOf("- Anna Berg"));
            Assert.Contains("| Every journey you admire began with someone who was afraid and took the first step anyway,… | more", screen);

            // The row shows only a prefix of the quote, so Tap falls back to its Contains match.
            // Unfolded, the row shows the full text, the headings and less.
            var unfolded = device.Do("tap A mistake you own");
            Assert.Contains("Eva Stone | Club president | <allpro_App_share.png> | A mistake you own and learn from is worth more to the team than a success that nobody can explain or repeat tomorrow. | OWNING THE MISTAKE | How mistakes turn into lessons. | START BEFORE YOU ARE READY | The first chapter is about taking the first step, even when the way ahead is not clear. | less", unfolded);

            var folded = device.Do("tap less");
            Assert.DoesNotContain("OWNING THE MISTAKE", folded);
            Assert.Contains("| A mistake you own and learn from is worth more to the team than a success that nobody… | more", folded);

            Assert.Contains("== Chapters ==", device.Do("tap COURAGE"));
        }

        [Fact]
        public void ChapterMenu_LocksWhatIsLocked_OpensAnUnlockedChapter_ClosesOnTheOpenOne_RefreshesOnQuoteUnlocked()
        {
            // On day 5 chapters 1 and 2 are unlocked and chapter 3 is locked, matching RuleTests.
            SkippedOnDay(5);
            var device = NewDevice();
            device.Start();
            var menu = device.Do("tap PATIENCE");
            Assert.Contains("- Courage | <allpro_App_unlock.png>", menu);
            Assert.Contains("- Teamwork | <allpro_App_lock.png>", menu);
            Assert.Contains("== Chapters ==", device.Do("tap Teamwork"));

            Assert.Contains("- Eva Stone | Club president", device.Do("tap Courage"));
            // Choosing the chapter already shown closes the menu back on it.
            device.Do("tap COURAGE");
            Assert.Contains("== COURAGE ==", device.Do("tap Courage"));

            // Day 7 unlocks a chapter 3 quote, and the alarm refreshes the open menu.
            device.Do("tap COURAGE");
            SkippedOnDay(7);
            Assert.Contains("- Teamwork | <allpro_App_unlock.png>", device.Do("alarm"));
        }

        [Fact]
        public void Share_HandsTheQuotesShareImageAndItsNameToTheShareSheet()
        {
            SkippedOnDay(1);
            var device = NewDevice();
            device.Start();
            // Tap trims the angle brackets off an image's text, so the bare file name finds the
            // first share image.
            var screen = device.Do("tap allpro_App_share.png");

            var path = Path.Combine(Path.GetTempPath(), "share1.png");
            Assert.Contains("share: share1.png file://" + path, screen);
            // The shared temp file must hold the same bytes as the quote's image resource.
            using (var image = ResourceService.GetQuoteImageStream("share1.png"))
            using (var copy = new MemoryStream())
            {
                image.CopyTo(copy);
                Assert.Equal(copy.ToArray(), File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void DailyReminder_SetsOneAlarmWithTheNextQuote_PostsIt_QueuesTheNext_SurvivesABoot_BringsTheAppBack()
        {
            SkippedOnDay(4);
            var device = NewDevice();
            device.Start();
            var alarm = Phone.AlarmManager.Alarms.Single();
            // On day 4 the one alarm falls at tomorrow's local midnight and carries the next
            // quote.
            Assert.Equal(new DateTimeOffset(DateTime.Today.AddDays(1)).ToUnixTimeMilliseconds(), alarm.TriggerAtMillis);
            Assert.Equal("Patience", alarm.Operation.Intent.Extras.GetString("title"));
            Assert.Equal("Do one thing well, then the next.", alarm.Operation.Intent.Extras.GetString("text"));

            device.Do("tap PATIENCE");
            Assert.Contains("== COURAGE ==", device.Do("tap Courage"));
            device.Do("back");

            SkippedOnDay(5);
            Assert.Contains("notification: Patience: Do one thing well, then the next.", device.Do("alarm"));
            Assert.Equal("Patience", Phone.AlarmManager.Alarms.Single().Operation.Intent.Extras.GetString("title"));
            // Tapping the notification opens the quote's chapter with its row on top, and clears
            // the notification.
            var screen = device.Do("notification");
            Assert.Contains("== PATIENCE ==\n<allpro_App_Logo_Medium.png>\nPATIENCE\n<allpro_App_sidedrawer.png>\n- Marco Lind | Team captain | <allpro_App_share.png> | Do one thing well", screen);
            Assert.DoesNotContain("notification: ", screen);

            device.Do("boot");
            Assert.Single(Phone.AlarmManager.Alarms);

            // Unjoined settings leave no alarm, matching the null reminder time in RuleTests.
            Settings.FilePath += ".new";
            NewDevice().Start();
            Assert.Empty(Phone.AlarmManager.Alarms);
        }

        [Fact]
        public void PrivacyPolicy_OpensItsAddress_BackLeavesTheAppRunning()
        {
            var device = NewDevice();
            device.Start();
            // Screen reports each external intent once, as an opened line for a plain address.
            Assert.Contains("opened: http://www.program-site.example/privacy-statement/", device.Do("tap Privacy policy"));
            var activity = Phone.Activity;
            // Back leaves for the home screen; open then shows the same activity.
            Assert.Contains("== home screen ==", device.Do("back"));
            Assert.Contains("Are you a member?", device.Do("open"));
            Assert.Same(activity, Phone.Activity);
        }
    }
}
