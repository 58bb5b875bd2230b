using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// A class which internally calls our internal XCT.Init method - see source here
    /// https://github.com/xamarin/XamarinCommunityToolkit/blob/master/Xamarin.CommunityToolkit/Helpers/XCT.cs
    /// This class should only be used when needing to init the toolkit in an environment like Prism.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            // Calling this from app code forces the toolkit to initialise where it would not
            // otherwise be set up.
            XCT.Init();
        }
    }
}
