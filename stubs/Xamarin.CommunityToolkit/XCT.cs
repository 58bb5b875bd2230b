// Stand-in for Xamarin.CommunityToolkit's XCT.Init: the call that makes sure the toolkit's
// assembly is loaded (so its XAML namespace resolves) and records that it was set up.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
