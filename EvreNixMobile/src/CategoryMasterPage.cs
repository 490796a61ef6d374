/*
 * Builds the categories screen as a side menu with a category detail page, both driven by one
 * program service.
 */
using EvreNix.Mobile.Pages;
using EvreNix.Mobile.Services;
using Xamarin.Forms;

namespace EvreNix.Mobile
{
    public class CategoryMasterPage : MasterDetailPage
	{
        public CategoryMasterPage(IProgramService programService)
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

			Master = new MenuPage(programService);
			Detail = new CategoryPage(programService);
		}
	}
}
