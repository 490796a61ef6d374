/*
 * Picks the app's first screen from the program service's progress and wraps it in a navigation
 * page that takes its bar colors from resources. One service instance is created lazily and passed
 * to whichever page is built.
 */
using System;
using Xamarin.Forms;
using EvreNix.Mobile.Pages;
using EvreNix.Mobile.Services;

namespace EvreNix.Mobile
{
	public class App : Application
	{
        public const string PrivacyPolicyUrl = "http://www.quotes-program.example/privacy-statement/";
		public const string CategoryChangedMsg = "CategoryChanged";
        public const string QuoteUnlockedMsg = "QuoteUnlocked";

		/// <summary>
		/// Lazy creates the local service on the first read of ProgramService and returns that same
		/// instance on every later read.
		/// </summary>
		private static readonly Lazy<IProgramService> _programService = new Lazy<IProgramService>(() =>
		{
            return new LocalProgramService();
		});

		public static IProgramService ProgramService
		{
			get { return _programService.Value; }
		}

		public App()
		{
            ProgramService.PreloadSchools();

            // Unregistered users get registration, registered users who have not started get the
            // landing page, and everyone else goes straight to the categories.
            Page mainPage;
			if (!ProgramService.IsRegistered())
			{
				mainPage = new RegistrationPage(ProgramService);
			}
            else if (!ProgramService.IsStarted())
			{
                mainPage = new LandingPage(ProgramService);
			}
			else
			{
                mainPage = new CategoryMasterPage(ProgramService);
			}

			MainPage = new NavigationPage(mainPage)
            {
                BarTextColor = ResourceService.TextColor,
                BarBackgroundColor = ResourceService.BackgroundColor
            };
		}
	}
}
