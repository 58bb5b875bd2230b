// Stand-in for Rg.Plugins.Popup's Android entry point: Popup.Init(context), which the activity
// calls before any popup can be shown.
using System;
using Android.Content;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>The context given to Init; null until Init is called.</summary>
        public static Context Context { get; private set; }

        public static bool IsInitialized => Context != null;

        public static void Init(Context context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }
    }
}
