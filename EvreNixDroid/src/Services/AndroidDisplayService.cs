/*
 * Registered by the assembly Dependency attribute, so DependencyService hands this out for
 * IDisplayService; both properties reread the display metrics on each get.
 */
using EvreNix.Droid.Services;
using EvreNix.Mobile.Services;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidDisplayService))]

namespace EvreNix.Droid.Services
{
    /// <summary>
    /// The screen in layout units: pixels divided by the display density.
    /// </summary>
    public class AndroidDisplayService : IDisplayService
    {
        public double Width
        {
            // Int divided by float is float division: 1080 pixels at density 3 give 360 layout
            // units.
            get { return Application.Context.Resources.DisplayMetrics.WidthPixels / Application.Context.Resources.DisplayMetrics.Density; }
        }

        public double Height
        {
            get { return Application.Context.Resources.DisplayMetrics.HeightPixels / Application.Context.Resources.DisplayMetrics.Density; }
        }
    }
}
