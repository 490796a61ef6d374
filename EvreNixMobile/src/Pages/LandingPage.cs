/*
 * Shows a full-screen welcome page without a navigation bar: the logo, a greeting built from the
 * stored name, three notice lines and the stored start date. While the page is on screen it
 * listens for the quote-unlocked message. When that message arrives and the program service
 * reports an unlocked category, the page stops listening and opens the category page modally.
 * Listening starts in OnAppearing and is removed in OnDisappearing, so each appearance holds one
 * subscription.
 */
using System;
using EvreNix.Mobile.Controls;
using EvreNix.Mobile.Helpers;
using Xamarin.Forms;
using EvreNix.Mobile.Services;
using EvreNix.Mobile.Properties;

namespace EvreNix.Mobile.Pages
{
    public class LandingPage : ContentPage
    {
        /// <summary>
        /// Kept so the message handler can query unlock state and pass the same service on to the
        /// category page.
        /// </summary>
        readonly IProgramService _programService;

        public LandingPage(IProgramService programService)
        {
            _programService = programService;

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundImage = ResourceService.BackgroundImageName;
            // Labels sit in a stack with zero spacing, so the padded empty ContentView is what
            // opens a 30-unit gap below the logo. The date uses the current culture's long date
            // pattern ("D").
            Content = new StackLayout
            {
                Children =
                    {
                        new Image
                            {
                                Source = ResourceService.LogoReg,
                                HorizontalOptions = LayoutOptions.Center,
                            },
                        new ContentView
                            {
                                Padding = 30,
                            },

                        new ApwLabel(ResourceService.FontBold)	{ HorizontalOptions = LayoutOptions.Center,  Text = string.Format(Properties.Resources.Welcome, Settings.Name) },

                        new ApwLabel	{ HorizontalOptions = LayoutOptions.Center,  Text = Properties.Resources.Notice1},
                        new ApwLabel	{ HorizontalOptions = LayoutOptions.Center, Text = Properties.Resources.Notice2 },
                        new ApwLabel	{ HorizontalOptions = LayoutOptions.Center, Text = Properties.Resources.Notice3 },

                        new ApwLabel	{HorizontalOptions = LayoutOptions.Center, Text = Settings.StartDate.ToString("D")},
                    },
                Padding = new Thickness(40, 50, 40, 0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,   
            };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The handler may run on another thread, so it moves to the main thread before
            // touching the service or navigation.
            MessagingCenter.Subscribe<object>(this, App.QuoteUnlockedMsg, sender => Device.BeginInvokeOnMainThread(() =>
            {
                // The message alone does not navigate. If the last unlocked category id is 0 or
                // below, the page stays in place and stays subscribed.
                if (_programService.GetLastUnlockedCategoryId() > 0)
                {
                    // Unsubscribing before the push stops a second message from opening another
                    // category page. The push is not awaited.
                    UnSubscribeFromMessages();
                    Navigation.PushModalAsync(new CategoryMasterPage(_programService));
                }
            }));
        }
        private void UnSubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<object>(this, App.QuoteUnlockedMsg);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription made in OnAppearing, so a hidden page does not react to
            // the message.
            UnSubscribeFromMessages();
        }
    }
}
