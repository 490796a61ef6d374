/*
 * Holds one category's quotes for display and takes its title from the first quote's category.
 * Both Update overloads change the existing Quotes collection in place, so a bound list keeps the
 * same instance. Title stays unchanged when a category has no quotes.
 */
using System.Linq;
using System.Collections.ObjectModel;
using EvreNix.Mobile.Services;

namespace EvreNix.Mobile.ViewModels
{
    public class CategoryViewModel : BaseViewModel
    {
        #region Fields

        private readonly IProgramService _programService;

        private int id;
        private string title;
        private ObservableCollection<QuoteViewModel> quotes;

        #endregion

        #region Properties

        public int Id
        {
            get { return id; }
            set { Set(ref id, value, "Id"); }
        }

        public string Title
        {
            get { return title; }
			set { Set(ref title, value, "Title"); }
        }

        public ObservableCollection<QuoteViewModel> Quotes
        {
            get { return quotes; }
            set { Set(ref quotes, value, "Quotes"); }
        }

        #endregion

        public CategoryViewModel(IProgramService programService)
        {
            _programService = programService;

			Id = _programService.GetLastUnlockedCategoryId();
			Quotes = _programService.GetQuotesForCategory(Id);
			if (Quotes.Count > 0)
			{
				Title = Quotes[0].Category;
			}
        }

		/// <summary>
		/// Adds newly unlocked quotes at the top without removing those already shown. An id below
		/// 1 means no category was known, so the last unlocked one is fetched again.
		/// </summary>
		public void Update()
		{
			if (Id < 1)
			{
				Id = _programService.GetLastUnlockedCategoryId();
			}
            if (Id > 0)
            {
                var latest = _programService.GetQuotesForCategory(Id);
                // Walking backwards and inserting at 0 keeps the service's order: existing [C]
                // with latest [A, B, C] gives [B, C] and then [A, B, C].
                for (int i = latest.Count - 1; i >= 0; --i)
                {
                    if (!Quotes.Any(q => q.Id == latest[i].Id))
                    {
                        Quotes.Insert(0, latest[i]);
                    }
                }
                if (Quotes.Count > 0)
                {
                    Title = Quotes[0].Category;
                }
            }
		}

		/// <summary>
		/// Switches to another category by clearing the list and refilling it.
		/// </summary>
		public void Update(int categoryId)
		{
			Id = categoryId;
			Quotes.Clear();

            foreach (var quote in _programService.GetQuotesForCategory(Id))
            {
                Quotes.Add(quote);
            }
            if (Quotes.Count > 0)
            {
                Title = Quotes[0].Category;
            }
		}
    }
}
