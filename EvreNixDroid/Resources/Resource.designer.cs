// The ids that aapt gives the resources in Resources/, as a Xamarin.Android build writes them.
namespace EvreNix.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int allpro_app_lock = 2130837504;
			public const int allpro_app_logo_medium = 2130837505;
			public const int allpro_app_logo_signup = 2130837506;
			public const int allpro_app_share = 2130837507;
			public const int allpro_app_sidedrawer = 2130837508;
			public const int allpro_app_unlock = 2130837509;
			public const int bg = 2130837510;
			public const int ic_stat_name = 2130837511;
		}

		public partial class Style
		{
			public const int QuaretroTheme = 2130903040;
		}
	}
}
