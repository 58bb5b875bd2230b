// Stand-in for Rg.Plugins.Popup's Android entry point: Popup.Init(context), which the activity
// calls before any popup can be shown; from then on the back key closes the top popup first.
using System;
using Android.Content;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>The context given to Init; null until Init is called.</summary>
        public static Context Context { get; private set; }

        public static bool IsInitialized => Context != null;

        public static void Init(Context context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (Context == null)
                Android.Phone.BackHandlers.Add(BackPressed);
            Context = context;
        }

        static bool BackPressed()
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count == 0)
                return false;
            if (!stack[stack.Count - 1].SendBackButtonPressed())
                PopupNavigation.Instance.PopAsync();
            return true;
        }
    }
}
