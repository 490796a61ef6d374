/*
 * A Picker set to ResourceService's form text colour and font family on creation.
 */
using EvreNix.Mobile.Services;
using Xamarin.Forms;

namespace EvreNix.Mobile.Controls
{
    public class ApwPicker : Picker
    {
        public ApwPicker()
        {
            TextColor = ResourceService.FormTextColor;
            FontFamily = ResourceService.FontFamily;
        }
    }
}
