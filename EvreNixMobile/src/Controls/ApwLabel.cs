using EvreNix.Mobile.Services;
using Xamarin.Forms;

namespace EvreNix.Mobile.Controls
{
    /// <summary>
    /// A label in the app's text colour and font, or in the font given.
    /// </summary>
    public class ApwLabel : Label
    {
        public ApwLabel() : this(ResourceService.Font)
        {
        }

        public ApwLabel(Font font)
        {
            TextColor = ResourceService.TextColor;
            Font = font;
        }
    }
}
