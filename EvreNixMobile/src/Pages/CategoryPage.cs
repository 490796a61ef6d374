/*
 * Builds a page that shows the quotes of one category as a list of full-screen cells under a fixed
 * header with a logo, the uppercased category title and a menu icon. The constructor creates the
 * CategoryViewModel as the page's BindingContext, and the header and list bind to it. Each cell
 * stacks a background image, an author and position strip, a share button and a text panel that
 * expands through its view model's commands. OnAppearing refreshes the view model, hands it to the
 * parent master-detail page and subscribes to two app messages, and OnDisappearing removes both
 * subscriptions. On Android, a second tap handler also resizes the cell to fit the expanded text.
 */
using EvreNix.Mobile.Controls;
using EvreNix.Mobile.Helpers;
using EvreNix.Mobile.Properties;
using EvreNix.Mobile.Services;
using EvreNix.Mobile.ViewModels;
using System;
using Xamarin.Forms;

namespace EvreNix.Mobile.Pages
{
	public class CategoryPage : ContentPage
	{
		readonly IProgramService _programService;
		ApwListView _list;
		
		/// <summary>
		/// The header height is used for the page header, the header strip inside each cell and the
		/// offset of the text panel, and it is subtracted from the display height for the cell
		/// height.
		/// </summary>
		int _headerHeight = 50;
		Thickness _padding = new Thickness(20, 10);
		Color _semiTransparentBgr = Color.FromRgba(0, 40, 52, 127);

		public CategoryViewModel ViewModel
		{
			get
			{
				// A BindingContext of another type makes this cast throw InvalidCastException.
				return (CategoryViewModel)BindingContext;
			}
			set
			{
				BindingContext = value;
			}
		}

		public MasterDetailPage ParentPage
		{
			get
			{
				// This returns null while the page has no parent, and it throws if the parent is
				// not a MasterDetailPage.
				return (MasterDetailPage)Parent;
			}
		}

		public CategoryPage(IProgramService programService)
		{
			BackgroundColor = ResourceService.BackgroundColor;
			_programService = programService;

			this.SetBinding<CategoryViewModel>(TitleProperty, m => m.Title, BindingMode.OneWay, new ActionConverter(s => ((string)s).ToUpper()));

			ViewModel = new CategoryViewModel(_programService);

			var logo = new Image { Source = ResourceService.Logo, HorizontalOptions = LayoutOptions.StartAndExpand };
			var title = new ApwLabel(ResourceService.FontBold) { Text = ViewModel.Title, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			title.SetBinding<CategoryViewModel>(Label.TextProperty, m => m.Title, BindingMode.OneWay, new ActionConverter(s => ((string)s).ToUpper()));
			var menu = new Image { Source = ResourceService.Menu, HorizontalOptions = LayoutOptions.EndAndExpand };
			// The bottom padding is 3 on iOS and 0 on Android and Windows Phone.
			var header = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = _headerHeight, Padding = new Thickness(10, ResourceService.TopPadding, 10, Device.OnPlatform(3, 0, 0)) };
			header.Children.Add(logo);
			header.Children.Add(new ContentView { Content = title, HorizontalOptions = LayoutOptions.CenterAndExpand });
			header.Children.Add(menu);
            // A tap anywhere on the header opens the master pane.
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(o => OnCategoryClicked(o)) });
			var list = BuildList();
			var stack = new StackLayout();
			stack.Children.Add(header);
			stack.Children.Add(list);
			// With zero spacing the list starts directly under the header.
			stack.Spacing = 0;
			Content = stack;
		}
		ApwListView BuildList()
		{
			_list = new ApwListView
			{
				HideSeparator = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HasUnevenRows = true,
				ItemsSource = ViewModel.Quotes,
				BackgroundColor = ResourceService.BackgroundColor,
				ItemTemplate = new DataTemplate(() =>
				{
					// Sizes are read each time the template creates a cell. For example, with a
					// display height of 640 and a TopPadding of 20, the cell is 640 - 50 - 20 =
					// 570 high and its text panel is 570 - 50 = 520 high.
					var width = DependencyService.Get<IDisplayService>().Width;
					var height = DependencyService.Get<IDisplayService>().Height - _headerHeight - ResourceService.TopPadding;

					var header = new Label { BackgroundColor = _semiTransparentBgr };

					var author = new ApwLabel(ResourceService.FontSmall);
					author.SetBinding<QuoteViewModel>(Label.TextProperty, m => m.Author);

					var position = new ApwLabel(ResourceService.FontBoldSmall);
					position.SetBinding<QuoteViewModel>(Label.TextProperty, m => m.Position);

					var share = new Image { Source = ResourceService.ShareIcon };
					var shareCont = new ContentView { Content = share, Padding = new Thickness(Device.OnPlatform(20, 10, 10), 10, 10, 10) };
					var shareRecognizer = new TapGestureRecognizer { };
					shareRecognizer.SetBinding<QuoteViewModel>(TapGestureRecognizer.CommandProperty, m => m.ShareCommand);
					shareCont.GestureRecognizers.Add(shareRecognizer);

					var text = new ApwLabel { };
					text.SetBinding<QuoteViewModel>(Label.TextProperty, m => m.Text);
					var tapOnText = new ApwLabel(ResourceService.FontBoldSmall) { Text = Properties.Resources.More, TextColor = ResourceService.TitleColor, HorizontalOptions = LayoutOptions.End };
					// The visibility bindings read the Result of each visibility property, so each
					// cell shows either "more" or "less" and the title and category blocks as the
					// quote view model decides.
					tapOnText.SetBinding<QuoteViewModel>(IsVisibleProperty, m => m.IsShowMoreVisible.Result);

					var title = new ApwLabel(ResourceService.FontTitle) { TextColor = ResourceService.TitleColor };
					title.SetBinding<QuoteViewModel>(Label.TextProperty, m => m.Title);
					title.SetBinding<QuoteViewModel>(IsVisibleProperty, m => m.IsTitleVisible.Result);
					var description = new ApwLabel();
					description.SetBinding<QuoteViewModel>(Label.TextProperty, m => m.Description);
					description.SetBinding<QuoteViewModel>(IsVisibleProperty, m => m.IsDescriptionVisible.Result);
					var titleDescrCont = new StackLayout { Padding = new Thickness(0, 8, 0, 0), Children = { title, description }, Spacing = 0 };
					titleDescrCont.SetBinding<QuoteViewModel>(IsVisibleProperty, m => m.IsTitleAndDescrContainerVisible.Result);

					var categoryOfQuote = new ApwLabel(ResourceService.FontBoldSmall) { TextColor = ResourceService.TitleColor };
					categoryOfQuote.SetBinding<QuoteViewModel>(Label.TextProperty, m => m.CategoryTitle);
					categoryOfQuote.SetBinding<QuoteViewModel>(IsVisibleProperty, m => m.IsCategoryTitleVisible.Result);
					var categoryDescrOfQuote = new ApwLabel();
					categoryDescrOfQuote.SetBinding<QuoteViewModel>(Label.TextProperty, m => m.CategoryDescription);
					categoryDescrOfQuote.SetBinding<QuoteViewModel>(IsVisibleProperty, m => m.IsCategoryDescriptionVisible.Result);
					var categoryOfQuoteCont = new StackLayout { Padding = new Thickness(0, 8, 0, 0), Children = { categoryOfQuote, categoryDescrOfQuote }, Spacing = 0 };
					categoryOfQuoteCont.SetBinding<QuoteViewModel>(IsVisibleProperty, m => m.IsCategoryAndDescrContainerVisible.Result);

					var tapOnTextClose = new ApwLabel(ResourceService.FontBoldSmall) { Text = Properties.Resources.Less, TextColor = ResourceService.TitleColor, HorizontalOptions = LayoutOptions.End };
					tapOnTextClose.SetBinding<QuoteViewModel>(IsVisibleProperty, m => m.IsShowLessVisible.Result);

					// This zero-height label fills the spare space above the container, which
					// pushes the text panel to the bottom of the cell.
					var bottomOffset = new Label { HeightRequest = 0, VerticalOptions = LayoutOptions.FillAndExpand };

					var container = new StackLayout { Padding = _padding, Spacing = 5, BackgroundColor = Color.FromRgba(0, 40, 52, 230), Children = { text, tapOnText, titleDescrCont, categoryOfQuoteCont, tapOnTextClose } };
					var content = new StackLayout { Children = { bottomOffset, container }, Spacing = 0 };
					Layout layoutWithContent;

					// Android uses the content directly and relies on the cell growing (see
					// OnTextClicked). Other platforms wrap it in a ScrollView so long text scrolls
					// inside the fixed-height panel.
					if (Device.OS == TargetPlatform.Android)
					{
						layoutWithContent = content;
					}
					else
					{
						layoutWithContent = new ScrollView { Content = content };
					}
					// The panel background switches between the semi-transparent colour and
					// transparent according to IsExpanded.
					layoutWithContent.SetBinding<QuoteViewModel>(VisualElement.BackgroundColorProperty, m => m.IsExpanded, BindingMode.OneWay, new ToggleConverter(_semiTransparentBgr, Color.Transparent));
					var tapOnContentRecognizer = new TapGestureRecognizer { };
					tapOnContentRecognizer.SetBinding<QuoteViewModel>(TapGestureRecognizer.CommandProperty, m => m.TextCommand);
					container.GestureRecognizers.Add(tapOnContentRecognizer);

					var image = new Image { Aspect = Aspect.AspectFill };
					image.SetBinding<QuoteViewModel>(Image.SourceProperty, m => m.Image);
					// The image fills the cell, and the header strip covers the top 50 units. The
					// share button is a 50 by 50 square at the right edge, and the text panel
					// fills the rest of the cell below the header.
					var cell = new ApwViewCell
					{
						View = new AbsoluteLayout
						{
							Children =
								{
									{ image, new Rectangle(0,0, width, height) },
									{ header, new Rectangle(0,0, width, _headerHeight) },
									{ author, new Rectangle(20,6, width- 50, 20) },
									{ position, new Rectangle(20,26, width-50, 20) },
									{ shareCont, new Rectangle(width-50, 0, 50, 50) },
									{ layoutWithContent, new Rectangle(0,_headerHeight, width, height-_headerHeight) }
								}
						},
						Height = height
					};
					cell.SetBinding<QuoteViewModel>(ApwViewCell.IsCellExpandedProperty, m => m.IsCellExpanded);
					// Android adds another recognizer to the container. It carries the container,
					// the cell and the cell's starting height, so OnTextClicked can resize the
					// cell.
					if (Device.OS == TargetPlatform.Android) // Android. 
					{
						var tapOnContent = new TapGestureRecognizer
						{
							CommandParameter = new TapEventArgs { View = container, Cell = cell, Height = height },
							Command = new Command(OnTextClicked),
						};
						container.GestureRecognizers.Add(tapOnContent);
					}
					return cell;
				})
			};
			// Binding ItemsSource means a replaced Quotes collection on the view model reaches the
			// list.
			_list.SetBinding<CategoryViewModel>(ItemsView<Xamarin.Forms.Cell>.ItemsSourceProperty, m => m.Quotes);
			return _list;
		}

		/// <summary>
		/// This carries what OnTextClicked needs to resize a cell.
		/// </summary>
		class TapEventArgs
		{
			public View View { get; set; }
			public Cell Cell { get; set; }
			public double Height { get; set; }
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The view model is refreshed every time the page appears.
			ViewModel.Update();
			// The parent page gets this view model, so its title follows the category title in
			// uppercase.
			ParentPage.BindingContext = ViewModel;
			ParentPage.SetBinding<CategoryViewModel>(TitleProperty, m => m.Title, BindingMode.OneWay, new ActionConverter(s => ((string)s).ToUpper()));

			// Subscriptions are added on every appearance, and OnDisappearing removes them so
			// handlers don't pile up.
			MessagingCenter.Subscribe<object, int>(this, App.CategoryChangedMsg, (sender, categoryId) =>
			 {
				 // This handler runs on whatever thread sent the message, unlike the unlock
				 // handler below.
				 ViewModel.Update(categoryId);
			 });

			MessagingCenter.Subscribe<object>(this, App.QuoteUnlockedMsg, sender =>
			 {
				 // The unlock refresh is marshalled to the UI thread before it touches the view
				 // model.
				 Device.BeginInvokeOnMainThread(() =>
				 {
					 ViewModel.Update();
				 });
			 });
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<object, int>(this, App.CategoryChangedMsg);
			MessagingCenter.Unsubscribe<object>(this, App.QuoteUnlockedMsg);
		}
		void OnCategoryClicked(object o)
		{
            ParentPage.IsPresented = true;
		}
		void OnTextClicked(object o)
		{
			// The parameter is always the TapEventArgs built in the Android template.
			var eA = (TapEventArgs)o;
			var viewModel = (QuoteViewModel)eA.Cell.BindingContext;
			// The cell grows only while the quote is expanded, and only if it is too short. For
			// example, a container 700 high in a cell 570 high gives a cell height of 700 + 50 =
			// 750.
			if (viewModel.IsExpanded)
			{
				if (eA.Cell.Height < eA.View.Height + _headerHeight)
				{
					eA.Cell.Height = eA.View.Height + _headerHeight;
				}
			}
			else
			{
				// When the quote is collapsed, the cell returns to the height it was created with.
				if (eA.Cell.Height != eA.Height)
				{
					eA.Cell.Height = eA.Height;
				}
			}
		}
	}
}
