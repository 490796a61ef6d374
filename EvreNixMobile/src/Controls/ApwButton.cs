/*
 * A Button that takes its text and background colours from ResourceService on creation.
 */
using EvreNix.Mobile.Services;
using Xamarin.Forms;

namespace EvreNix.Mobile.Controls
{
    public class ApwButton : Button
    {
        public ApwButton()
        {
            TextColor = ResourceService.ButtonTextColor;
            BackgroundColor = ResourceService.ButtonBackgroundColor;
        }
    }
}
