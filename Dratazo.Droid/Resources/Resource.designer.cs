// Resource ids of the files in Resources/, as the Android build makes them.
namespace Dratazo.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int DratazoLogoOff = 0x7f020000;
			public const int DratazoLogoOn = 0x7f020001;
			public const int frame_battery2 = 0x7f020002;
			public const int frame_battery_charge = 0x7f020003;
			public const int frame_dojapack2 = 0x7f020004;
			public const int frame_dojapack_charge = 0x7f020005;
			public const int Icon = 0x7f020006;
			public const int SliderThumb = 0x7f020007;
		}

		public partial class Style
		{
			public const int NoTitleBarTheme = 0x7f030000;
		}
	}
}
