using EvreNix.DTO;
using EvreNix.Mobile.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvreNix.Mobile.Services
{
    /// <summary>
    /// The program as the pages and view models see it: the user's registration, the quotes
    /// unlocked so far and the schools to choose from.
    /// </summary>
    public interface IProgramService
    {
        bool IsLocal { get; }

        void PreloadSchools();

        bool IsRegistered();

        bool IsStarted();

        int GetLastUnlockedCategoryId();

        int GetLastUnlockedQuoteId();

        Quote GetNextQuoteToUnlock();

        void MarkQuoteAsRead(int day);

        string GetCategoryName(int categoryId);

        ObservableCollection<MenuItemViewModel> GetMenuItems();

        ObservableCollection<QuoteViewModel> GetQuotesForCategory(int categoryId);

        List<School> GetDefaultSchools();

        Task<List<School>> GetSchools();

        Task<RegistrationResult> Register(RegistrationViewModel model);

        void SkipRegistration(RegistrationViewModel model);
    }
}
