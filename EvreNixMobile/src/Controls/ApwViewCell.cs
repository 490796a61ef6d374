using Xamarin.Forms;

namespace EvreNix.Mobile.Controls
{
    /// <summary>
    /// A view cell with the colour it shows while selected, and whether its content is expanded.
    /// </summary>
    public class ApwViewCell : ViewCell
    {
        public static readonly BindableProperty IsCellExpandedProperty = BindableProperty.Create("IsCellExpanded", typeof(bool), typeof(ApwViewCell), false);

        public Color SelectedColor { get; set; }

        public bool IsCellExpanded
        {
            get { return (bool)GetValue(IsCellExpandedProperty); }
            set { SetValue(IsCellExpandedProperty, value); }
        }
    }
}
