#pragma warning disable 1591

namespace GalvaTia.Droid
{
	// Resource ids the head's code uses; the files they name are placeholders under Resources/.
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f0800a9
			public const int ic_delete_gray_18dp = 2131165353;

			private Drawable()
			{
			}
		}

		public partial class Layout
		{
			// aapt resource value: 0x7f0c0068
			public const int Tabbar = 2131492968;

			// aapt resource value: 0x7f0c0069
			public const int Toolbar = 2131492969;

			private Layout()
			{
			}
		}

		public partial class Raw
		{
			// aapt resource value: 0x7f110000
			public const int BIP = 2131820544;

			private Raw()
			{
			}
		}
	}
}
#pragma warning restore 1591
