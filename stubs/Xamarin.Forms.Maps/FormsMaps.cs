// Stand-in for Xamarin.Forms.Maps' Android entry point: Xamarin.FormsMaps.Init(activity, bundle),
// which the activity calls before a map can be shown.
using System;
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>The activity given to Init; null until Init is called.</summary>
        public static Activity Context { get; private set; }

        public static bool IsInitialized => Context != null;

        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity ?? throw new ArgumentNullException(nameof(activity));
        }
    }
}
