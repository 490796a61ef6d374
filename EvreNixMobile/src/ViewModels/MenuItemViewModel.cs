/*
 * Menu entry for one category whose title color follows its state. Selected entries get the
 * highlight color, and the rest get the normal or disabled color according to IsEnabled. The color
 * is recomputed when selection or the enabled state changes.
 */
using Xamarin.Forms;
using EvreNix.Mobile.Services;

namespace EvreNix.Mobile.ViewModels
{
    public class MenuItemViewModel : BaseViewModel
    {
        private Color _titleColor;
        private bool _isSelected;

        public Color TitleColor
        {
            get { return _titleColor; }
            set { Set(ref _titleColor, value); }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                Set(ref _isSelected, value);
                // Recomputed after the flag is stored, because GetTitleColor reads IsSelected.
                TitleColor = GetTitleColor();
            }
        }

        public int CategoryId { get; set; }
        public string Title { get; set; }

        protected override void OnEnabledChanged()
        {
            base.OnEnabledChanged();
            TitleColor = GetTitleColor();
        }

        public Color GetTitleColor()
        {
            if (IsSelected)
            {
                return ResourceService.HighlightTextColor;
            }

            return IsEnabled ? ResourceService.TextColor : ResourceService.DisabledTextColor;
        }
    }
}
