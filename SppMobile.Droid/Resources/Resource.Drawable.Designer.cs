#pragma warning disable 1591

namespace Evritro.Mobile.SppMobile.Droid
{
	public partial class Resource
	{
		// Ids that Debian's aapt gave the drawables under Resources/drawable.
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int icon = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int printer = 2130837505;
			
			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
