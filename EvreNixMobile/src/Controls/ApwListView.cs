/*
 * A ListView whose HideSeparator maps to SeparatorVisibility: true sets None, false sets Default.
 */
using Xamarin.Forms;

namespace EvreNix.Mobile.Controls
{
    public class ApwListView : ListView
    {
        public bool HideSeparator
        {
            get { return SeparatorVisibility == SeparatorVisibility.None; }
            set { SeparatorVisibility = value ? SeparatorVisibility.None : SeparatorVisibility.Default; }
        }
    }
}
