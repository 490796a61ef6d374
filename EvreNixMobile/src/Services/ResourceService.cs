/*
 * Supplies shared look-and-feel values and asset lookups as static members: per-platform font
 * families and the Font objects built from them, fixed colours, image file names, and loaders for
 * images embedded in the app's assembly. Font and colour getters build a new value on each read.
 * The file images are wrapped in Lazy fields, so each is created on first access and then reused.
 * Platform choices use Device.OnPlatform, whose arguments are in iOS, Android, Windows Phone
 * order.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace EvreNix.Mobile.Services
{
    public static class ResourceService
    {
        /// <summary>
        /// Prefix of manifest resource names for embedded files. GetAuthorImage, GetQuoteImage and
        /// GetQuoteImageStream append "Quotes." and the given name to it.
        /// </summary>
        public static string CommonRoot = "EvreNix.Mobile.Resources.";
        /// <summary>
        /// Prefix of the device-side image file names. It is a writable field, but each Lazy image
        /// reads it only on first access, so a later change does not alter images already created.
        /// </summary>
        public static string DeviceRoot = "allpro_App_";

        public static string BackgroundImageName = "bg.png";
        public static Assembly Assembly
        {
            get
            {
                // Embedded resources are looked up in the assembly that contains App, not in the
                // calling assembly.
                return typeof(App).GetTypeInfo().Assembly;
            }
        }
        public static int TopPadding
        {
            // Gives 20 on iOS and 0 on Android and Windows Phone.
            get { return Device.OnPlatform(20, 0, 0); }
        }
        public static string FontFamily
        {
            // Android gets a font file name, iOS the font's own name and Windows Phone a family
            // name, matching the OnPlatform argument order.
            get { return Device.OnPlatform("OpenSans-CondensedLight", "OpenSans-CondLight.ttf", "Open Sans"); }
        }
        public static Font Font
        {
            get { return Font.OfSize(FontFamily, NamedSize.Medium); }
        }
        public static Font FontSmall
        {
            get { return Font.OfSize(FontFamily, NamedSize.Small); }
        }
        public static string FontFamilyBold
        {
            get { return Device.OnPlatform("OpenSans-CondensedBold", "OpenSans-CondBold.ttf", "Open Sans Condensed"); }
        }
        public static Font FontBold
        {
            // The bold family is also given the Bold attribute, so bold is requested twice.
            get { return Font.OfSize(FontFamilyBold, NamedSize.Medium).WithAttributes(FontAttributes.Bold); }
        }
        public static Font FontBoldSmall
        {
            get { return Font.OfSize(FontFamilyBold, NamedSize.Small).WithAttributes(FontAttributes.Bold); }
        }
        public static string FontFamilyTitle
        {
            get { return Device.OnPlatform("Rokkitt-Bold", "Rokkitt-Bold.ttf", "Rokkitt"); }
        }
        public static Font FontTitle
        {
            get { return Font.OfSize(FontFamilyTitle, NamedSize.Large).WithAttributes(FontAttributes.Bold); }
        }
        public static Color TextColor
        {
            get { return Color.White; }
        }
        public static Color TitleColor
        {
            get { return Color.FromRgba(179, 209, 52, 255); }
        }
        public static Color BackgroundColor
        {
            get { return Color.FromRgb(00, 40, 52); }
        }
        public static Color DisabledTextColor
        {
            get { return Color.FromRgba(255, 255, 255, 102); }
        }
        public static Color DisabledBackgroundColor
        {
            get { return Color.FromRgba(00, 22, 46, 255); }
        }
        public static Color FormTextColor
        {
            get { return Color.Black; }
        }
        public static Color FormBackgroundColor
        {
            get { return Color.White; }
        }
        public static Color ButtonTextColor
        {
            get { return Color.FromRgba(1, 21, 28, 250); }
        }
        public static Color ButtonBackgroundColor
        {
            get { return Color.FromRgb(197, 216, 45); }
        }
        public static Color HighlightBackgroundColor
        {
            get { return Color.FromRgb(197, 216, 45); }
        }
        public static Color HighlightTextColor
        {
            get { return Color.FromHex("002834"); }
        }

        /// <summary>
        /// Each lambda turns a string into a FileImageSource through its implicit conversion. For
        /// example, with the default DeviceRoot, logoReg yields "allpro_App_Logo_signup.png".
        /// </summary>
        private static Lazy<FileImageSource> logo = new Lazy<FileImageSource>(() => DeviceRoot + "Logo_Medium.png");
        private static Lazy<FileImageSource> logoReg = new Lazy<FileImageSource>(() => DeviceRoot + "Logo_signup.png");
        private static Lazy<FileImageSource> shareIcon = new Lazy<FileImageSource>(() => DeviceRoot + "share.png");
        private static Lazy<FileImageSource> locked = new Lazy<FileImageSource>(() => DeviceRoot + "lock.png");
        private static Lazy<FileImageSource> unlocked = new Lazy<FileImageSource>(() => DeviceRoot + "unlock.png");
        private static Lazy<FileImageSource> menu = new Lazy<FileImageSource>(() => DeviceRoot + "sidedrawer.png");
        /// <summary>
        /// Unlike the other images, this path ignores DeviceRoot, and only MenuIcon reads it.
        /// </summary>
        private static Lazy<FileImageSource> menuIcon = new Lazy<FileImageSource>(() => "Toolkit.Content\\ApplicationBar.Select.png");


        public static FileImageSource Logo
        {
            get { return logo.Value; }
        }

        public static FileImageSource LogoReg
        {
            get { return logoReg.Value; }
        }        
        public static FileImageSource ShareIcon
        {
            get { return shareIcon.Value; }
        }

        public static FileImageSource Locked
        {
            get { return locked.Value; }
        }
        public static FileImageSource Unlocked
        {
            get { return unlocked.Value; }
        }
        public static FileImageSource Menu
        {
            get { return menu.Value; }
        }
        public static FileImageSource MenuIcon
        {
            // Only Windows Phone gets a menu icon. On every other platform this returns null, so
            // callers must allow for it.
            get { return Device.OS == TargetPlatform.WinPhone ? menuIcon.Value : null; }
        }
 

        public static ImageSource GetAuthorImage(string name)
        {
            // GetAuthorImage and GetQuoteImage build the same name, so author pictures also sit
            // under the Quotes prefix. For example, name "x.png" resolves to
            // "EvreNix.Mobile.Resources.Quotes.x.png".
            return ImageSource.FromResource(string.Concat(ResourceService.CommonRoot, "Quotes.", name));
        }
        public static ImageSource GetQuoteImage(string name)
        {
            return ImageSource.FromResource(string.Concat(ResourceService.CommonRoot, "Quotes.", name));
        }
        public static Stream GetQuoteImageStream(string name)
        {
            // Returns the raw stream, or null when no resource has that name. The caller owns the
            // stream and must dispose it.
            return Assembly.GetManifestResourceStream(string.Concat(ResourceService.CommonRoot, "Quotes.", name));
        }
    }
}
