/*
 * Shows a registration form whose picker, entries and join button are bound to a
 * RegistrationViewModel held as the page's BindingContext, with a loading overlay bound to IsBusy.
 * Update loads the school list on first appearance, filling the picker from the program service
 * or, when that throws, from default schools, then shows an alert. While the page is visible it
 * listens for the quote-unlocked message and reloads schools only if the last load failed.
 * Pressing join either skips registration or registers, then pushes the next page modally.
 */
using EvreNix.DTO;
using EvreNix.Mobile.Controls;
using EvreNix.Mobile.Helpers;
using EvreNix.Mobile.Properties;
using EvreNix.Mobile.Services;
using EvreNix.Mobile.ViewModels;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace EvreNix.Mobile.Pages
{
    public class RegistrationPage : ContentPage
    {
        #region Constructor(s)

        /// <summary>
        /// Every control is built here and reads its values through bindings to ViewModel, which
        /// reaches each control as the inherited BindingContext once the tree is assigned to
        /// Content at the end.
        /// </summary>
        public RegistrationPage(IProgramService programService)
        {
            BackgroundImage = ResourceService.BackgroundImageName;
            NavigationPage.SetHasNavigationBar(this, false);

            _programService = programService;

            // Must be set before the user-type loop below, which reads ViewModel.UserTypes.
            ViewModel = new RegistrationViewModel(_programService);

            var logo = new Image { Source = ResourceService.LogoReg };
            logo.HorizontalOptions = LayoutOptions.Center;

            // A local program asks whether the user is a member; otherwise the upper-cased
            // about-you heading is shown.
            var message = new ApwLabel(ResourceService.FontBold) { Text = _programService.IsLocal ? Properties.Resources.AreYouAMember : Properties.Resources.AboutYou.ToUpper() };

            var header = new StackLayout 
            {
                Children = { logo, message },
                Padding = new Thickness(20, 30, 20, 5),
                Spacing = 30,
            };           

            // School Dropdown
            _school = new ApwPicker { Title = _programService.IsLocal ? Properties.Resources.ChooseProgram : Properties.Resources.ChooseSchool };
            // The picker starts empty and Update adds school names in the order of
            // ViewModel.Schools, so a selected index lines up with that list.
            _school.SetBinding<RegistrationViewModel>(Picker.SelectedIndexProperty, m => m.SchoolIndex);          
            // All inputs and the join button share IsEnabled, so Update and OnJoinClicked lock the
            // whole form by clearing that one flag.
            _school.SetBinding<RegistrationViewModel>(VisualElement.IsEnabledProperty, m => m.IsEnabled);

            var schoolBoxView = new ContentView 
            {
                Content = _school,
                Padding = _padding,
                BackgroundColor = ResourceService.FormBackgroundColor,
            };

            // Name
            var name = new ApwEntry { Placeholder = Properties.Resources.Name, Keyboard = Keyboards.Capitalize };
            name.SetBinding<RegistrationViewModel>(Entry.TextProperty, m => m.Name);
            name.SetBinding<RegistrationViewModel>(VisualElement.IsEnabledProperty, m => m.IsEnabled);

            var nameBoxView = new ContentView 
            {
                Content = name,
                Padding = _padding,
                BackgroundColor = ResourceService.FormBackgroundColor,
            };
            // Name, email and user type show only while IsExpanded is true; the school picker is
            // always visible.
            nameBoxView.SetBinding<RegistrationViewModel>(VisualElement.IsVisibleProperty, m => m.IsExpanded);

            // Email
            var email = new ApwEntry { Placeholder = Properties.Resources.Email, Keyboard = Keyboard.Email };
            email.SetBinding<RegistrationViewModel>(Entry.TextProperty, m => m.Email);
            email.SetBinding<RegistrationViewModel>(VisualElement.IsEnabledProperty, m => m.IsEnabled);

            var emailBoxView = new ContentView 
            {
                Content = email,
                Padding = _padding,
                BackgroundColor = ResourceService.FormBackgroundColor,
            };
            emailBoxView.SetBinding<RegistrationViewModel>(VisualElement.IsVisibleProperty, m => m.IsExpanded);

            // User Type
            var usertype = new ApwPicker { Title = Properties.Resources.UserType };
            // User types are added once at construction, unlike schools, which Update loads later.
            foreach (string userType in ViewModel.UserTypes)
                usertype.Items.Add(userType);
            usertype.SetBinding<RegistrationViewModel>(Picker.SelectedIndexProperty, m => m.UserTypeIndex);
            usertype.SetBinding<RegistrationViewModel>(VisualElement.IsEnabledProperty, m => m.IsEnabled);

            var usertypeBoxView = new ContentView 
            {
                Content = usertype,
                Padding = _padding,
                BackgroundColor = ResourceService.FormBackgroundColor,
            };
            usertypeBoxView.SetBinding<RegistrationViewModel>(VisualElement.IsVisibleProperty, m => m.IsExpanded);

            var fields = new StackLayout 
            {
                Children = { schoolBoxView, nameBoxView, emailBoxView, usertypeBoxView },
                Spacing = 1,
            };

            var join = new ApwButton { Text = Properties.Resources.JoinProgram.ToUpper(), Font = ResourceService.FontBold };
            join.SetBinding<RegistrationViewModel>(VisualElement.IsEnabledProperty, m => m.IsEnabled);
            // A disabled button raises no Clicked, so the bound IsEnabled keeps OnJoinClicked from
            // running during a load or registration.
            join.Clicked += OnJoinClicked;

            // Privacy
            var privacyPolicy = new Label 
            { 
                Text = Properties.Resources.PrivacyPolicy, 
                TextColor = ResourceService.TextColor, 
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
            };
            privacyPolicy.GestureRecognizers.Add(new TapGestureRecognizer 
            { 
                Command = new Command(o => 
                {
                    // Opens the privacy statement with whatever the device uses for web addresses.
                    Device.OpenUri(new Uri("http://www.program-site.example/privacy-statement/")); 
                })
            });

            var actions = new StackLayout 
            {
                Children = { join, privacyPolicy },
                Padding = new Thickness(25, 23, 25, 10),
                Spacing = 17,
            };

            var content = new ScrollView 
            {
                Content = new StackLayout 
                {
                    Children = { header, fields, actions }
                }
            };

            // Loading Overlay
            var loader = new AbsoluteLayout { BackgroundColor = Color.FromRgba(0, 0, 0, 0.2) };
            // The overlay and each of its children are bound to IsBusy, so they all appear and
            // disappear together.
            loader.SetBinding<RegistrationViewModel>(VisualElement.IsVisibleProperty, m => m.IsBusy);

            var frame = new Frame { BackgroundColor = Color.FromRgba(0, 0, 0, 0.7) };
            frame.SetBinding<RegistrationViewModel>(VisualElement.IsVisibleProperty, m => m.IsBusy);

            var indicator = new ActivityIndicator { Color = Color.FromRgba(1, 1, 1, 1F) };
            indicator.SetBinding<RegistrationViewModel>(VisualElement.IsVisibleProperty, m => m.IsBusy);
            indicator.SetBinding<RegistrationViewModel>(ActivityIndicator.IsRunningProperty, m => m.IsBusy);

            var loading = new ApwLabel(ResourceService.FontBold) { 
                TextColor = Color.FromRgba(1, 1, 1, 0.7), 
                Text = Properties.Resources.Loading, 
                HorizontalTextAlignment = TextAlignment.Center, 
                VerticalTextAlignment = TextAlignment.Center, 
            };
            loading.SetBinding<RegistrationViewModel>(VisualElement.IsVisibleProperty, m => m.IsBusy);

            // The overlay geometry is computed once from the display size at construction and
            // starts below the top padding. Its constant constraints do not follow later size
            // changes.
            var left = 0.0;
            var top = ResourceService.TopPadding;
            var width = DependencyService.Get<IDisplayService>().Width;
            var height = DependencyService.Get<IDisplayService>().Height - ResourceService.TopPadding;

            // Each child is centred on width / 2, and the 96-unit frame spans 48 either side of
            // it. For example, a width of 320 places the frame at x = 112.
            loader.Children.Add(frame, new Rectangle(left + width / 2 - 48, top + height / 2 - 48, 96.0, 96.0));
            // The 40-unit indicator runs from 32 above to 8 above the vertical centre, in the
            // upper half of the frame.
            loader.Children.Add(indicator, new Rectangle(left + width / 2 - 20, top + height / 2 - 32, 40.0, 40.0));
            // The 24-unit label runs from 8 to 32 below the centre, just under the indicator and
            // inside the frame's lower half.
            loader.Children.Add(loading, new Rectangle(left + width / 2 - 48, top + height / 2 + 8, 96.0, 24.0));

            // Relative Layout
            var relative = new RelativeLayout();

            // The scroll view fills the parent's width and height and is offset by the top
            // padding.
            relative.Children.Add(content,
                Constraint.Constant(left),
                Constraint.Constant(top),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height));

            // The loader is added after the content, so it is drawn above it.
            relative.Children.Add(loader,
                Constraint.Constant(left),
                Constraint.Constant(top),
                Constraint.Constant(width),
                Constraint.Constant(height));

            Content = relative;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Horizontal padding is 20. Vertical padding follows OnPlatform's argument order: 8 on
        /// iOS, 8 on Android and 1 on Windows Phone.
        /// </summary>
        Thickness _padding = new Thickness(20, Device.OnPlatform(8, 8, 1));

        readonly IProgramService _programService;

        /// <summary>
        /// Update sets this when fetching schools throws and clears it on success. The
        /// quote-unlocked handler reloads only while it is true.
        /// </summary>
        bool _errorEncountered;

        /// <summary>
        /// Kept as a field because Update clears and refills its items and OnAppearing checks their
        /// count.
        /// </summary>
        readonly Picker _school;

        /// <summary>
        /// Backed by BindingContext, so assigning it rebinds every control. The getter casts, which
        /// throws if BindingContext holds another type.
        /// </summary>
        public RegistrationViewModel ViewModel
        {
            get
            {
                return (RegistrationViewModel)BindingContext;
            }
            set
            {
                BindingContext = value;
            }
        }

        #endregion

        #region Helper Method(s)

        /// <summary>
        /// Locks the form and shows the overlay while the school list is fetched, then fills the
        /// picker and unlocks the form.
        /// </summary>
        async Task Update()
        {
            string message = null;

            try
            {
                ViewModel.IsBusy = true;
                ViewModel.IsEnabled = false;
                // Items are cleared before the await, so names from an earlier load are neither
                // kept nor duplicated when the new list is appended.
                _school.Items.Clear();
                ViewModel.Schools = await _programService.GetSchools();
                _errorEncountered = false;
            }
            catch (Exception e)
            {
                _errorEncountered = true;
                // On any failure the default schools are used, so the picker is still filled. A
                // WebException gets the no-connection text; any other exception gets its own
                // message.
                ViewModel.Schools = _programService.GetDefaultSchools();
                if (e is WebException)
                    message = Properties.Resources.ErrorNoConnection;
                else
                    message = e.Message;
            }
            finally
            {
                // Runs after success and after the fallback alike.
                foreach (School school in ViewModel.Schools)
                    _school.Items.Add(school.Name);

                ViewModel.IsEnabled = true;
                ViewModel.IsBusy = false;
            }

            // The alert comes after finally, so the overlay is already hidden and the form enabled
            // when it appears.
            if (!string.IsNullOrEmpty(message))
                await DisplayAlert("", message, Properties.Resources.OK);
        }

        #endregion

        #region Virtual Method(s)        

        /// <summary>
        /// Schools load only while the picker is empty. Returning to the page keeps an earlier
        /// list, while an empty result is fetched again on the next appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_school.Items.Count == 0)
                await Update();

            // This subscription is made on each appearance and removed by UnSubscribeFromMessages
            // when the page disappears or navigates away in OnJoinClicked.
            MessagingCenter.Subscribe<object>(this, App.QuoteUnlockedMsg, async sender =>
            {
                // Get applicable schools IF an error has been encountered 
                if (_errorEncountered)
                {
                    // PreloadSchools is called without awaiting it before Update fetches again.
                    _programService.PreloadSchools();
                    await Update();
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pairs with the subscription made in OnAppearing.
            UnSubscribeFromMessages();
        }

        #endregion

        #region Event Handler(s)

        /// <summary>
        /// Validates first. An invalid form only shows ViewModel.Errors and leaves the busy and
        /// enabled flags untouched.
        /// </summary>
        async void OnJoinClicked(object sender, EventArgs e)
        {
            if (ViewModel.IsValid)
            {
                ViewModel.IsBusy = true;
                ViewModel.IsEnabled = false;

                // Skip registration IF a school has not been picked
                if (ViewModel.SchoolId < 1)
                {
                    _programService.SkipRegistration(ViewModel);
                    // Unsubscribing before the message is sent keeps this page's own handler from
                    // reacting to it. In this branch the message goes out after the push; in the
                    // success branch it goes out before.
                    UnSubscribeFromMessages();
                    await Navigation.PushModalAsync(new CategoryMasterPage(_programService));
                    MessagingCenter.Send<object>(this, App.QuoteUnlockedMsg);
                }
                else
                {
                    RegistrationResult result;
                    try
                    {
                        // The user's choices are sent through the view model. The result's
                        // Success, ProgramStartDate and Errors decide the next step.
                        result = await _programService.Register(ViewModel);
                    }
                    catch (Exception ex)
                    {
                        // A failure that Register did not turn into a result is shown as one, the way
                        // Update shows it.
                        result = new RegistrationResult { Errors = new List<string> { ex is WebException ? Properties.Resources.ErrorNoConnection : ex.Message } };
                    }

                    if (result.Success)
                    {
                        // Compares local time with the program's start date. A program that has
                        // already started opens the categories page; one starting later opens the
                        // landing page.
                        if (DateTime.Now >= result.ProgramStartDate)
                        {
                            // Unsubscribing comes before the send below, for the same reason as in
                            // the skip branch.
                            UnSubscribeFromMessages();
                            MessagingCenter.Send<object>(this, App.QuoteUnlockedMsg);
                            await Navigation.PushModalAsync(new CategoryMasterPage(_programService));
                        }
                        else
                        {
                            UnSubscribeFromMessages();
                            await Navigation.PushModalAsync(new LandingPage(_programService));
                        }
                    }
                    else
                    {
                        // All errors are joined one per line, so two errors become a two-line
                        // alert.
                        await DisplayAlert("", string.Join(Environment.NewLine, result.Errors), Properties.Resources.OK);
                    }
                }

                // Reached after navigation or an error alert alike, so the form is unlocked again
                // whichever branch ran.
                ViewModel.IsEnabled = true;
                ViewModel.IsBusy = false;
            }
            else
            {
                await DisplayAlert("", ViewModel.Errors, Properties.Resources.OK);
            }
        }

        #endregion

        #region Method(s)

        /// <summary>
        /// Removes only this page's quote-unlocked subscription. It is called from OnDisappearing
        /// and before each navigation in OnJoinClicked.
        /// </summary>
        void UnSubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<object>(this, App.QuoteUnlockedMsg);
        }

        #endregion
    }
}
