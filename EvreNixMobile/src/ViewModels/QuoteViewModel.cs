/*
 * Presents one quote as a cell that toggles between short and full text. Expanding swaps Text,
 * sets every detail-visibility flag to the new state and show-more to the opposite. It also marks
 * the quote as read through the program service and flips the cell's expanded flag. Sharing hands
 * an image stream named by ShareName to the platform sharing service.
 */
using Xamarin.Forms;
using System.Windows.Input;
using EvreNix.Mobile.Services;
using EvreNix.Mobile.Helpers;

namespace EvreNix.Mobile.ViewModels
{
    public class QuoteViewModel : BaseViewModel
    {
        #region Fields
        private EvreNix.Mobile.Services.IProgramService _programService;
        private string text;
        private bool isExpanded;
        private ICommand textCommand;
        private ICommand shareCommand;
		private bool isCellExpanded;
        #endregion

        #region Properties
        public int Id { get; set; }
        public int Day { get; set; }
		public string Category { get; set; }
		public string Author { get; set; }
        public string Position { get; set; }
        public string ShortText { get; set; }
        public string FullText { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CategoryTitle { get; set; }
        public string CategoryDescription { get; set; }
        public string ImageName { get; set; }
        public ImageSource Image { get; set; }
        public string ShareName { get; set; }

        /// <summary>
        /// Bound display text, which IsExpanded fills from FullText or ShortText.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { Set(ref text, value, "Text"); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            // Text changes only when the value differs. On iOS the backing field is set on every
            // assignment, even an unchanged one, while elsewhere it is set only on a change. The
            // visibility flags are reassigned every time.
            set
            {
                if (isExpanded != value)
                {
                    Text = value ? FullText : ShortText;
                    if (Device.OS != TargetPlatform.iOS)
                    {
                        Set(ref isExpanded, value, "IsExpanded");
                    }
                }
                if (Device.OS == TargetPlatform.iOS)
                {
                    Set(ref isExpanded, value, "IsExpanded");
                }

                // The chained assignment gives these seven flags the same value. Show-more is the
                // only inverse, so show-more and show-less always hold opposite values.
                IsTitleVisible.Result = IsDescriptionVisible.Result = IsCategoryTitleVisible.Result = IsCategoryDescriptionVisible.Result = IsShowLessVisible.Result = 
                    IsTitleAndDescrContainerVisible.Result = IsCategoryAndDescrContainerVisible.Result = value;
                IsShowMoreVisible.Result = !value;
            }
        }

        /// <summary>
        /// One observable wrapper for each piece of the detail layout, so each can be bound on its
        /// own. Their Result is set from IsExpanded.
        /// </summary>
        public NotifyOnPropertyChange<bool> IsTitleVisible { get; set; }
        public NotifyOnPropertyChange<bool> IsDescriptionVisible { get; set; }
        public NotifyOnPropertyChange<bool> IsCategoryTitleVisible { get; set; }
        public NotifyOnPropertyChange<bool> IsCategoryDescriptionVisible { get; set; }
        public NotifyOnPropertyChange<bool> IsShowLessVisible { get; set; }
        public NotifyOnPropertyChange<bool> IsTitleAndDescrContainerVisible { get; set; }
        public NotifyOnPropertyChange<bool> IsCategoryAndDescrContainerVisible { get; set; }
        public NotifyOnPropertyChange<bool> IsShowMoreVisible { get; set; }

        public ICommand TextCommand { get { return textCommand; } }
        public ICommand ShareCommand { get { return shareCommand; } }

        public bool IsCellExpanded
        {
            get { return isCellExpanded; }
            set { Set(ref isCellExpanded, value, "IsCellExpanded"); }
        }
        #endregion

        public QuoteViewModel(IProgramService programService)
        {
            _programService = programService;
            IsTitleVisible = new NotifyOnPropertyChange<bool>(true, false);
            IsDescriptionVisible = new NotifyOnPropertyChange<bool>(true, false);
            IsCategoryTitleVisible = new NotifyOnPropertyChange<bool>(true, false);
            IsCategoryDescriptionVisible = new NotifyOnPropertyChange<bool>(true, false);
            IsShowLessVisible = new NotifyOnPropertyChange<bool>(true, false);
            IsTitleAndDescrContainerVisible = new NotifyOnPropertyChange<bool>(true, false);
            IsCategoryAndDescrContainerVisible = new NotifyOnPropertyChange<bool>(true, false);
            IsShowMoreVisible = new NotifyOnPropertyChange<bool>(true);

            // The field is read after the toggle, so the quote is marked read by its Day, not its
            // Id, each time it expands and never when it collapses.
            textCommand = new Command(() =>
            {
                IsExpanded = !IsExpanded;
                if (isExpanded)
                {
                    _programService.MarkQuoteAsRead(Day);
                }
                // Flips on every tap, whether the quote expands or collapses.
                IsCellExpanded = !isCellExpanded;
			});

			shareCommand = new Command(() =>
			{
                // The sharing service is looked up through DependencyService on each tap, so the
                // platform implementation is resolved at share time.
                DependencyService.Get<ISocialSharingService>().Share(ResourceService.GetQuoteImageStream(ShareName), ShareName);
			});
		}
	}
}
