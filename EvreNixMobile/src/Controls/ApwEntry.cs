/*
 * An Entry set to ResourceService's form text colour and font family on creation.
 */
using EvreNix.Mobile.Services;
using Xamarin.Forms;

namespace EvreNix.Mobile.Controls
{
    public class ApwEntry : Entry
    {
        public ApwEntry()
        {
            TextColor = ResourceService.FormTextColor;
            FontFamily = ResourceService.FontFamily;
        }
    }
}
