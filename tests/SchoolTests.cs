/*
 * Runs school registration and reading-progress checks end to end against a local web server and a
 * simulated phone. The constructor picks a free loopback port and points the app there through
 * EVRENIX_API_URL before any ProgramService exists. Each test calls StartServer before the page
 * loads its schools when it wants the server's schools. Tests drive the page with device commands,
 * then check Settings and the progress the server recorded. Dispose stops the server and clears
 * the variable, and the base class gives each test a fresh settings file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using EvreNix.DTO;
using EvreNix.Mobile.Helpers;
using EvreNix.Mobile.Pages;
using EvreNix.Mobile.Services;
using EvreNix.Mobile.ViewModels;
using Microsoft.AspNetCore.Builder;
using Stubs.WebApi;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace EvreNix.Tests
{
    /// <summary>
    /// School registration and reading progress through ProgramService, against the web API
    /// stand-in on this machine.
    /// </summary>
    public class SchoolTests : TestApp, IDisposable
    {
        readonly int _port;
        WebApplication _app;
        SchoolServer _server;

        public SchoolTests()
        {
            // Binding to port 0 lets the system choose a free port; stopping the listener frees it
            // for the server to bind later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("EVRENIX_API_URL", "http://127.0.0.1:" + _port + "/api/");
        }

        public void Dispose()
        {
            // _app is still null in a test that never started the server.
            _app?.StopAsync().Wait();
            // Clearing the variable keeps this test's URL out of later tests.
            Environment.SetEnvironmentVariable("EVRENIX_API_URL", null);
        }

        /// <summary>
        /// Any registerStatus other than 200 makes register requests fail with that status without
        /// reaching the server's handler; 500 drives the server-error case.
        /// </summary>
        void StartServer(int registerStatus = 200)
        {
            _app = SchoolServer.Create(new[] { "--urls", "http://127.0.0.1:" + _port }, out _server);
            _app.Use((context, next) =>
            {
                // Every other path, and every request when the status is 200, passes through
                // unchanged.
                if (registerStatus == 200 || context.Request.Path != "/api/user/register")
                    return next();
                context.Response.StatusCode = registerStatus;
                return Task.CompletedTask;
            });
            // Blocking until the server has started lets requests made straight afterwards reach
            // it.
            Task.Run(() => _app.StartAsync()).Wait();
        }

        /// <summary>The registration page of school mode, built as App builds its own, once it has
        /// loaded its schools.</summary>
        RegistrationPage OpenSchoolPage(Stubs.Device.Device device)
        {
            device.Start();
            var programService = new ProgramService();
            // Schools load before the page is built; with no server the list falls back to "No
            // school" and an alert is raised.
            programService.PreloadSchools();
            var page = new RegistrationPage(programService);
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(page);
            // A later "back" then "open" reloads the list, as the first test shows once the server
            // is up.
            device.Do("open");
            return page;
        }

        [Fact]
        public void SchoolList_NoSchoolThenTheServers_FallbackAndAlertWhileDown_ReloadedOnQuoteUnlocked()
        {
            var device = NewDevice();
            var page = OpenSchoolPage(device);
            Assert.Equal("There is no connection to the server. Please try again later. [OK]", ((FormsApplicationActivity)AndroidSystem.Current.Activity).Alerts.Single());
            Assert.Equal(new[] { "No school" }, page.ViewModel.Schools.Select(s => s.Name));

            StartServer();
            device.Do("back");
            device.Do("open");
            // "No school" stays first, followed by the server's schools in its order.
            Assert.Equal(new[] { "No school", "Northside School", "Lakeside School" }, page.ViewModel.Schools.Select(s => s.Name));
        }

        [Fact]
        public void ChoosingASchool_AsksForNameEmailAndUserType_ChecksThem_NoSchoolSkips()
        {
            StartServer();
            var device = NewDevice();
            OpenSchoolPage(device);
            // The form stays hidden until a real school is picked.
            Assert.DoesNotContain("[Name: ]", device.Screen());
            var form = device.Do("pick Choose your school Northside School");
            Assert.Contains("[Name: ]\n[E-mail: ]\nAre you a player?: Yes", form);

            // Name is empty and "ana@" is not a valid address, so both messages come in one alert.
            device.Do("type E-mail ana@");
            var errors = device.Do("tap JOIN THE PROGRAM");
            Assert.Contains("alert: Please enter your name.\nPlease enter a valid e-mail address. [OK]", errors);

            // Picking "No school" skips the checks and registration and goes on to the first
            // category, recording the skip.
            device.Do("pick Choose your school No school");
            Assert.Contains("== COURAGE ==", device.Do("tap JOIN THE PROGRAM"));
            Assert.True(Settings.RegistrationSkipped);
        }

        [Fact]
        public void Register_SavesTheAnswer_SchedulesTheReminder_GoesOnByTheStartDate_ServerErrorsSaveNothing()
        {
            StartServer();
            var device = NewDevice();
            OpenSchoolPage(device);
            device.Do("pick Choose your school Lakeside School");
            device.Do("type Name Ana");
            device.Do("type E-mail ana@example.com");
            device.Do("pick Are you a player? No");
            var landing = device.Do("tap JOIN THE PROGRAM");
            // Lakeside School saves id 2, and answering "No" saves user type 1.
            Assert.Equal((2, 1, "Ana", "ana@example.com"), (Settings.SchoolId, Settings.UserType, Settings.Name, Settings.Email));
            Assert.True(Settings.UserId > 0);
            // The start date comes back as 2099-09-07 08:30, so the reminder is set to that same
            // time and the landing page is the welcome screen.
            Assert.Equal(new DateTime(2099, 9, 7, 8, 30, 0), Settings.StartDate);
            Assert.Equal(new DateTime(2099, 9, 7, 8, 30, 0), Settings.ReminderTime);
            Assert.Contains("Welcome, Ana!", landing);
            Assert.Contains("alarm: 2099-09-07 08:30 Courage", landing);

            // Appending ".new" starts the next registration from an empty settings file.
            Settings.FilePath += ".new";
            device = NewDevice();
            OpenSchoolPage(device);
            device.Do("pick Choose your school Northside School");
            device.Do("type Name Ben");
            device.Do("type E-mail ben@example.com");
            Assert.Contains("== TEAMWORK ==", device.Do("tap JOIN THE PROGRAM"));

            Settings.FilePath += ".new";
            // Calling Register directly with unknown school 99 and no name or e-mail skips the
            // page's own checks, so the server's errors come back.
            var model = new RegistrationViewModel(new ProgramService()) { Schools = new List<School> { new School { Id = 99 } }, SchoolIndex = 0 };
            var result = Task.Run(() => new ProgramService().Register(model)).Result;
            Assert.False(result.Success);
            Assert.Equal(new[] { "The school does not exist.", "A name is required.", "An e-mail address is required." }, result.Errors);
            Assert.Equal(0, Settings.UserId);

            // The server restarts so every register request now fails with status 500.
            Task.Run(() => _app.StopAsync()).Wait();
            StartServer(500);
            device = NewDevice();
            var page = OpenSchoolPage(device);
            device.Do("pick Choose your school Northside School");
            device.Do("type Name Ben");
            device.Do("type E-mail ben@example.com");
            Assert.Contains("alert: Response status code does not indicate success: 500", device.Do("tap JOIN THE PROGRAM"));
            // After the failure the page is usable again and nothing is saved.
            Assert.True(page.ViewModel.IsEnabled && !page.ViewModel.IsBusy);
            Assert.Equal(0, Settings.UserId);
        }

        [Fact]
        public void ReadingProgress_OpeningAQuoteSetsItsDaysBitAndReportsItOnce_SkippedUsersReportNothing()
        {
            StartServer();
            // A registered user on day 8; the day-3 quote sets bit 1 << (3 - 1) = 4.
            Settings.UserId = 5;
            Settings.StartDate = DateTime.Now.AddDays(-7);
            var quote = new ProgramService().GetQuotesForCategory(1).Single(q => q.Day == 3);
            quote.TextCommand.Execute(null);
            Assert.Equal(4, Settings.QuotesStatus);
            Assert.True(SpinWait.SpinUntil(() => _server.Progress.TryGetValue(5, out var status) && status == 4, 5000));

            // With the bit already set, opening the quote again reports nothing; the sleep leaves
            // time for any stray report.
            _server.Progress[5] = 0;
            quote.TextCommand.Execute(null);
            quote.TextCommand.Execute(null);
            Thread.Sleep(300);
            Assert.Equal(0, _server.Progress[5]);

            // A user who skipped registration has no id, so opening a quote leaves the status at
            // 0.
            Settings.UserId = 0;
            Settings.QuotesStatus = 0;
            Settings.RegistrationSkipped = true;
            new ProgramService().GetQuotesForCategory(1).Single(q => q.Day == 3).TextCommand.Execute(null);
            Assert.Equal(0, Settings.QuotesStatus);
        }
    }
}
