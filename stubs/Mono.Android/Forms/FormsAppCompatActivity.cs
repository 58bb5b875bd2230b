// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts the
// Forms app. LoadApplication runs the app as the Android platform does: Application.Current,
// SendStart on the first start, SendSleep when stopped after a pause, SendResume when started after
// a restart; pages get OnAppearing/OnDisappearing when MainPage changes and on every push and pop
// of its NavigationPage; DisplayAlert becomes a dialog on the phone's screen; the back key goes to
// the popup handlers, then to the pages, and finishes the activity on the root page.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms.Internals;
using AndroidPhone = Android.Phone;
using Bundle = Android.OS.Bundle;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        enum Lifecycle
        {
            None,
            OnCreate,
            OnStart,
            OnResume,
            OnPause,
            OnStop,
            OnRestart,
            OnDestroy,
        }

        Application application;
        PageLifecycle pages;
        Lifecycle previousState = Lifecycle.None;
        Lifecycle currentState = Lifecycle.None;
        bool created;

        /// <summary>The layout the tabs of a TabbedPage are inflated from (set before base.OnCreate).</summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>The layout the navigation bar is inflated from (set before base.OnCreate).</summary>
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            created = true;
            SetState(Lifecycle.OnCreate);
        }

        protected void LoadApplication(Application application)
        {
            if (!created)
                throw new InvalidOperationException("Activity OnCreate was not called prior to loading the application. Did you forget a base.OnCreate call?");
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Detach();
            this.application = application;
            Application.SetCurrentApplication(application);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlertRequested);
            pages = new PageLifecycle(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(Lifecycle.OnStart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetState(Lifecycle.OnResume);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(Lifecycle.OnPause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(Lifecycle.OnStop);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(Lifecycle.OnRestart);
        }

        protected override void OnDestroy()
        {
            Detach();
            base.OnDestroy();
            SetState(Lifecycle.OnDestroy);
        }

        public override void OnBackPressed()
        {
            for (var i = AndroidPhone.BackHandlers.Count - 1; i >= 0; i--)
            {
                if (AndroidPhone.BackHandlers[i]())
                    return;
            }
            var root = application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application?.MainPage;
            if (root != null && root.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        void SetState(Lifecycle state)
        {
            previousState = currentState;
            currentState = state;
            if (application == null)
                return;
            if (previousState == Lifecycle.OnCreate && currentState == Lifecycle.OnStart)
                application.SendStart();
            else if (previousState == Lifecycle.OnRestart && currentState == Lifecycle.OnStart)
                application.SendResume();
            else if (previousState == Lifecycle.OnPause && currentState == Lifecycle.OnStop)
                application.SendSleep();
        }

        void Detach()
        {
            if (application == null)
                return;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            pages?.Dispose();
            pages = null;
        }

        void OnAlertRequested(Page sender, AlertArguments arguments)
        {
            var overlay = new global::Android.Overlay { Kind = "alert", Title = arguments.Title, Message = arguments.Message };
            if (arguments.Accept != null)
                overlay.Buttons.Add(new KeyValuePair<string, Action>(arguments.Accept, () => arguments.SetResult(true)));
            if (arguments.Cancel != null)
                overlay.Buttons.Add(new KeyValuePair<string, Action>(arguments.Cancel, () => arguments.SetResult(false)));
            overlay.Cancelled = () => arguments.SetResult(false);
            AndroidPhone.MainThread.Post(() => AndroidPhone.Show(overlay));
        }

        /// <summary>
        /// OnAppearing/OnDisappearing as the Android renderers give them. A NavigationPage that is
        /// MainPage is followed through its controller's requests: Forms raises PushRequested after
        /// the page is on the stack and PopRequested before it is taken off (no Task needs setting),
        /// so the covered or popped page disappears at once and the page now shown appears once the
        /// UI thread is done with the change. Inserting or removing a covered page changes nothing shown.
        /// </summary>
        sealed class PageLifecycle : IDisposable
        {
            readonly Application app;
            readonly Dictionary<NavigationPage, Page> shown = new Dictionary<NavigationPage, Page>();

            public PageLifecycle(Application app)
            {
                this.app = app;
                app.PropertyChanging += OnAppPropertyChanging;
                app.PropertyChanged += OnAppPropertyChanged;
                if (app.MainPage != null)
                {
                    Hook(app.MainPage);
                    Realize(app.MainPage);
                    Appear(app.MainPage);
                }
            }

            public void Dispose()
            {
                app.PropertyChanging -= OnAppPropertyChanging;
                app.PropertyChanged -= OnAppPropertyChanged;
                foreach (var nav in shown.Keys.ToList())
                    Unhook(nav);
            }

            void OnAppPropertyChanging(object sender, PropertyChangingEventArgs e)
            {
                if (e.PropertyName != nameof(Application.MainPage) || app.MainPage == null)
                    return;
                Unhook(app.MainPage);
                app.MainPage.SendDisappearing();
            }

            void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName != nameof(Application.MainPage) || app.MainPage == null)
                    return;
                Hook(app.MainPage);
                Realize(app.MainPage);
                Appear(app.MainPage);
            }

            void Hook(Page page)
            {
                if (!(page is NavigationPage nav) || shown.ContainsKey(nav))
                    return;
                INavigationPageController controller = nav;
                controller.PushRequested += OnPushRequested;
                controller.PopRequested += OnPopRequested;
                controller.PopToRootRequested += OnPopToRootRequested;
                shown[nav] = nav.CurrentPage;
            }

            void Unhook(Page page)
            {
                if (!(page is NavigationPage nav) || !shown.Remove(nav))
                    return;
                INavigationPageController controller = nav;
                controller.PushRequested -= OnPushRequested;
                controller.PopRequested -= OnPopRequested;
                controller.PopToRootRequested -= OnPopToRootRequested;
            }

            void OnPushRequested(object sender, NavigationRequestedEventArgs e) => Show((NavigationPage)sender, e.Page);

            void OnPopRequested(object sender, NavigationRequestedEventArgs e)
            {
                var stack = ((INavigationPageController)sender).Pages.ToList();
                var index = stack.IndexOf(e.Page);
                Show((NavigationPage)sender, index > 0 ? stack[index - 1] : null);
            }

            void OnPopToRootRequested(object sender, NavigationRequestedEventArgs e) => Show((NavigationPage)sender, e.Page);

            void Show(NavigationPage nav, Page page)
            {
                if (shown.TryGetValue(nav, out var previous) && previous != page)
                    previous?.SendDisappearing();
                shown[nav] = page;
                if (page != null)
                {
                    Realize(page);
                    Appear(page);
                }
            }

            bool IsShown(Page page) =>
                page == app.MainPage
                || (app.MainPage is NavigationPage nav && shown.TryGetValue(nav, out var current) && current == page);

            /// <summary>
            /// A page gets its (drawing-free) renderer when shown: Forms then counts it platform-
            /// enabled and runs what it held back for that, such as DisplayAlert.
            /// </summary>
            static void Realize(Page page)
            {
                page.IsPlatformEnabled = true;
                if (page is IPageContainer<Page> container && container.CurrentPage != null)
                    Realize(container.CurrentPage);
            }

            void Appear(Page page) => AndroidPhone.MainThread.Post(() =>
            {
                if (IsShown(page))
                    page.SendAppearing();
            });
        }
    }
}
