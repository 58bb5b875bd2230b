// Stand-in for Rg.Plugins.Popup's popup navigation: the one stack of popups shown over the app.
// A pushed popup stays on screen until it is popped or removed; it gets the application as its
// parent (so resources and alerts reach it) and Appearing, and gets Disappearing when it goes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    /// <summary>
    /// The popup stack. Its changes run on the caller's thread, which for the app is the UI
    /// thread; the phone redraws after each change.
    /// </summary>
    internal sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly HashSet<PopupPage> parented = new HashSet<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack.ToArray();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (!Popup.IsInitialized)
                throw new InvalidOperationException("You MUST call Rg.Plugins.Popup.Popup.Init(context) prior to using it.");
            if (stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before pushing it again.");

            stack.Add(page);
            if (page.Parent == null && Application.Current != null)
            {
                page.Parent = Application.Current;
                parented.Add(page);
            }
            page.SendAppearing();
            Android.Phone.NotifyScreenChanged();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new InvalidOperationException("No Page in PopupStack");
            return RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (!stack.Remove(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already.");

            page.SendDisappearing();
            if (parented.Remove(page))
                page.Parent = null;
            Android.Phone.NotifyScreenChanged();
            return Task.CompletedTask;
        }
    }
}
