/*
 * Keeps the side menu's category list and its one selected entry. Selecting an enabled entry
 * deselects the previous one, marks the new one and broadcasts CategoryChangedMsg with its
 * category id. Null or disabled entries are ignored and the selection stays unchanged. Update
 * rebuilds the list and decides which category to reselect.
 */
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using EvreNix.Mobile.Services;

namespace EvreNix.Mobile.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
    	private readonly IProgramService _programService;
		private MenuItemViewModel selectedMenuItem;
		private ObservableCollection<MenuItemViewModel> menuItems;
		/// <summary>
		/// The last unlocked quote id seen, so Update can tell whether a quote was unlocked since.
		/// </summary>
		private int _lastUnlockedQuoteID;

        public MenuItemViewModel SelectedMenuItem 
		{
			get
			{
				return selectedMenuItem;
			}
			set
			{
				if (value != null && value.IsEnabled)
				{
					if (selectedMenuItem != null)
					{
						selectedMenuItem.IsSelected = false;
					}
					Set(ref selectedMenuItem, value);
					if (selectedMenuItem != null)
					{
						selectedMenuItem.IsSelected = true;
					}

					MessagingCenter.Send<object, int>(this, App.CategoryChangedMsg, value.CategoryId);
				}
			}
		}

        public ObservableCollection<MenuItemViewModel> MenuItems
		{
			get { return menuItems; }
			set { Set(ref menuItems, value); }
		}

        public MenuViewModel(IProgramService programService)
        {
        	_programService = programService;

			MenuItems = _programService.GetMenuItems();
			var categoryID = _programService.GetLastUnlockedCategoryId();
            _lastUnlockedQuoteID = _programService.GetLastUnlockedQuoteId();
			SelectedMenuItem = MenuItems.FirstOrDefault(i => i.CategoryId == categoryID);
		}

		public void Update()
		{
			var categoryId = _programService.GetLastUnlockedCategoryId();
            var quoteID = _programService.GetLastUnlockedQuoteId();
            // A newly unlocked quote moves the selection to its category. Otherwise the category
            // the user had selected stays selected.
            if (quoteID != _lastUnlockedQuoteID)
            {
                _lastUnlockedQuoteID = quoteID;
            }
            else
            {
				categoryId = SelectedMenuItem != null ? SelectedMenuItem.CategoryId : categoryId;
            }
			MenuItems.Clear();

			foreach (var menuItem in _programService.GetMenuItems())
			{
				MenuItems.Add(menuItem);
				// Going through the property also sends the change message again. If no entry
				// matches, the old, removed entry stays selected.
				if (categoryId == menuItem.CategoryId)
				{
					SelectedMenuItem = menuItem;
				}
			}
		}
    }
}
