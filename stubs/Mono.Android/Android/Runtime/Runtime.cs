// Stand-in for Android.Runtime: the marker Xamarin puts on enum parameters bound from Java ints,
// and ResourceIdManager, which the generated Resource classes call from their static constructors.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        static readonly object gate = new object();

        /// <summary>True once the app's resource ids are final.</summary>
        public static bool IdsUpdated { get; private set; }

        /// <summary>
        /// On Android this renumbers library resource ids to the app's. On this phone every id is
        /// compiled final into the app's Resource class, so this only marks them final, once.
        /// </summary>
        public static void UpdateIdValues()
        {
            lock (gate)
                IdsUpdated = true;
        }
    }
}
