/*
 * Shows a chapter menu as a list bound to a MenuViewModel, where each row shows a title, a lock
 * image and a background chosen from the item's IsEnabled flag. The view model is built in the
 * constructor and becomes the BindingContext before the list reads its MenuItems and
 * SelectedMenuItem. While the page is visible, it refreshes the view model on each appearance
 * after the first and whenever a quote-unlocked message arrives. Tapping the selected row closes
 * the master pane if the item is enabled, and clears the selection if it is not.
 */
using EvreNix.Mobile.Controls;
using EvreNix.Mobile.Helpers;
using EvreNix.Mobile.Properties;
using EvreNix.Mobile.Services;
using EvreNix.Mobile.ViewModels;

using Xamarin.Forms;

namespace EvreNix.Mobile.Pages
{
    public class MenuPage : ContentPage
    {
        private ApwListView _menu;
        private readonly IProgramService _programService;
        /// <summary>
        /// Lets OnAppearing skip Update on the first appearance, when the view model has just been
        /// built.
        /// </summary>
        private bool _appearedOnce;

        /// <summary>
        /// Reads and writes BindingContext, so assigning a new view model rebinds every binding on
        /// the page.
        /// </summary>
        public MenuViewModel ViewModel
        {
            get { return (MenuViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        /// <summary>
        /// Casts Parent, so this can be used only when the page is hosted directly by a
        /// MasterDetailPage.
        /// </summary>
        public MasterDetailPage ParentPage
        {
            get { return (MasterDetailPage)Parent; }
        }

        public MenuPage(IProgramService programService)
        {
            BackgroundColor = ResourceService.BackgroundColor;

            _programService = programService;

            Title = Properties.Resources.Chapters;
            Icon = ResourceService.MenuIcon;

            // Must run before _menu is built, because the list initializer reads
            // ViewModel.MenuItems and SelectedMenuItem.
            ViewModel = new MenuViewModel(_programService);

            _menu = new ApwListView
            {
                BackgroundColor = ResourceService.BackgroundColor,
                ItemsSource = ViewModel.MenuItems,                
                SelectedItem = ViewModel.SelectedMenuItem,
                ItemTemplate = new DataTemplate(() =>
                {
                    var image = new Xamarin.Forms.Image();
                    // The image source follows IsEnabled, passed through a ToggleConverter that is
                    // given the unlocked and locked images.
                    image.SetBinding<MenuItemViewModel>(
                        Xamarin.Forms.Image.SourceProperty,
                        m => m.IsEnabled,
                        BindingMode.OneWay,
                        new ToggleConverter(ResourceService.Unlocked, ResourceService.Locked));

                    var label = new ApwLabel(ResourceService.FontBold)
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,                        
                    };
                    label.SetBinding<MenuItemViewModel>(Xamarin.Forms.Label.TextProperty, m => m.Title, BindingMode.OneWay);
                    label.SetBinding<MenuItemViewModel>(Xamarin.Forms.Label.TextColorProperty, m => m.TitleColor);

                    var stackLayout = new StackLayout
                    {
                        Children = { label, image },
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(15, 0),
                    };

                   // Device.OnPlatform takes iOS, Android and Windows Phone values in that order,
                   // so enabled rows are transparent only on Android.
                   stackLayout.SetBinding<MenuItemViewModel>(VisualElement.BackgroundColorProperty, 
                       m => m.IsEnabled, 
                       BindingMode.OneWay,
                       new ToggleConverter(Device.OnPlatform(ResourceService.BackgroundColor, Color.Transparent, ResourceService.BackgroundColor), ResourceService.DisabledBackgroundColor));

                    var viewCell = new ApwViewCell
                    {
                        View = stackLayout,
                        SelectedColor = ResourceService.HighlightBackgroundColor,
                    };
                    viewCell.SetBinding<MenuItemViewModel>(Cell.IsEnabledProperty, m => m.IsEnabled);
                    return viewCell;
                })
            };

            // The initializer copied the values only once; these bindings keep the list in step
            // with later view model changes, and TwoWay writes a tapped selection back to
            // SelectedMenuItem.
            _menu.SetBinding<MenuViewModel>(ListView.ItemsSourceProperty, m => m.MenuItems);
            _menu.SetBinding<MenuViewModel>(ListView.SelectedItemProperty, m => m.SelectedMenuItem, BindingMode.TwoWay);
            _menu.ItemTapped += OnItemTapped;

            Content = new StackLayout
            {
                Children = { _menu },
                Padding = new Thickness(0, ResourceService.TopPadding, 0, 0),
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_appearedOnce)
            {
                ViewModel.Update();
            }
            _appearedOnce = true;

            // Subscribes on every appearance and unsubscribes in OnDisappearing, so messages
            // update the menu only while it is visible. Update is marshalled to the main thread
            // because it changes bound UI state.
            MessagingCenter.Subscribe<object>(this, App.QuoteUnlockedMsg, sender =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.Update();
                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<object>(this, App.QuoteUnlockedMsg);
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Acts only when the tapped item is also the current selection.
            if (e.Item == _menu.SelectedItem)
            {
                var item = (MenuItemViewModel)e.Item;

                if (item.IsEnabled)
                {
                    ParentPage.IsPresented = false;
                }
                else
                {
                    // Clearing the selection also clears SelectedMenuItem through the TwoWay
                    // binding, so a locked chapter never stays selected.
                    _menu.SelectedItem = null;
                }
            }
        }
    }
}
