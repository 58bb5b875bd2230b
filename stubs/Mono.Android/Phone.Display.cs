// Stand-in for the phone's display and keyboard settings: screen size in pixels, density (the
// TC21's 720x1280 at xhdpi by default), the system's dark theme and whether the soft keyboard shows.
namespace Android
{
    public static partial class Phone
    {
        public static int ScreenWidthPixels { get; set; } = 720;
        public static int ScreenHeightPixels { get; set; } = 1280;

        /// <summary>Pixels per dp.</summary>
        public static double Density { get; set; } = 2.0;

        public static bool DarkTheme { get; set; }

        public static bool KeyboardShown { get; set; }
    }
}
