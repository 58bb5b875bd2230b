using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalvaTia
{
    public static class FormsExtensions
    {
        /// <summary>
        /// To solve double click fast navigation issue
        /// </summary>
        /// <returns>The nav.</returns>
        /// <param name="nav">Nav.</param>
        /// <param name="page">Page.</param>
        public static async Task PushSingleAsync(this INavigation nav, Page page)
        {
            // An empty stack has nothing to compare against, so the page is always pushed.
            if (nav.NavigationStack.Count > 0)
            {
                Type currentPage = nav.NavigationStack[nav.NavigationStack.Count - 1].GetType();
                Type futurePage = page.GetType();


                // If a NavigationPage is pushed the Page type is different (only for iOS)
                if (currentPage == typeof(NavigationPage))
                    currentPage = (nav.NavigationStack[nav.NavigationStack.Count - 1] as NavigationPage).RootPage?.GetType();

                if (futurePage == typeof(NavigationPage))
                    futurePage = (page as NavigationPage).RootPage?.GetType();

                // A page of the same type as the top one means a repeated tap, so the push is
                // dropped. A NavigationPage with no root page compares as null.
                if (futurePage == currentPage) return;
            }

            await nav.PushAsync(page, App.ANIMATE_NAV);

        }

        /// <summary>
        /// To solve double click fast navigation issue
        /// </summary>
        /// <returns>The nav.</returns>
        /// <param name="nav">Nav.</param>
        /// <param name="page">Page.</param>
        public static async Task PushModalSingleAsync(this INavigation nav, Page page)
        {
            // Duplicates are checked against the top of ModalStack.
            if (nav.ModalStack.Count > 0)
            {
                Type currentPage = nav.ModalStack[nav.ModalStack.Count - 1].GetType();
                Type futurePage = page.GetType();


                // If a NavigationPage is pushed the Page type is different (only for iOS)
                if (currentPage == typeof(NavigationPage))
                    currentPage = (nav.ModalStack[nav.ModalStack.Count - 1] as NavigationPage).RootPage?.GetType();

                if (futurePage == typeof(NavigationPage))
                    futurePage = (page as NavigationPage).RootPage?.GetType();

                if (futurePage == currentPage) return;
            }

            // Uses the default animated modal push instead of App.ANIMATE_NAV.
            await nav.PushModalAsync(page);
        }

        /// <summary>
        /// By the current page, find the last page of the same type in the stack
        /// </summary>
        /// <param name="nav">Navigation</param>
        /// <param name="page">Page to search in stack</param>
        /// <returns>Int value of the position in stack or null if not found</returns>
        public static int? StackFindIndex(this INavigation nav, Page page)
        {
            Type currentPage = page.GetType();
            int? foundIndex = null;

            // The loop runs to the end, so the last match wins. For example, a stack of types A,
            // B, A searched for A returns 2.
            for (int i = 0; i < nav.NavigationStack.Count; i++)
            {
                Type pt = nav.NavigationStack[i].GetType();
                // If a NavigationPage is pushed the Page type is different (only for iOS)
                if (pt == typeof(NavigationPage))
                    pt = (nav.NavigationStack[i] as NavigationPage).RootPage?.GetType();
                if (currentPage == typeof(NavigationPage))
                    currentPage = (page as NavigationPage).RootPage?.GetType();
                if (currentPage == pt) foundIndex = i;
            }

            return foundIndex;
        }

        /// <summary>
        /// Check if the current stacked page is of the same type
        /// </summary>
        /// <param name="nav">Stack</param>
        /// <param name="typePage">page type to search</param>
        /// <returns></returns>
        public static bool IsTheLastPage(this INavigation nav, Type typePage)
        {
            if (nav.NavigationStack.Count > 0)
            {
                // Type the last in the stack
                Type currentPage = nav.NavigationStack[nav.NavigationStack.Count - 1].GetType();

                // If a NavigationPage is pushed the Page type is different (only for iOS)
                if (currentPage == typeof(NavigationPage))
                    currentPage = (nav.NavigationStack[nav.NavigationStack.Count - 1] as NavigationPage).RootPage?.GetType();

                // A NavigationPage whose root is null gives null here, which never equals a
                // non-null type.
                return typePage == currentPage;
            }
            // An empty stack counts as not matching.
            return false;
        }

        /// <summary>
        /// Open an existing same page (clears the stack till the page found)
        /// or a new instance of the page
        /// </summary>
        /// <returns></returns>
        public static async Task OpenExistingOrPushSingleAsync(this INavigation nav, Page page)
        {
            int? idx = nav.StackFindIndex(page);
            if (idx != null)
            {
                // found a same page in the stack
                // remove pages to the lastly one of the same type found
                int pagesToRemove = nav.NavigationStack.Count - ((int)idx + 1);
                for (int i = 0; i < pagesToRemove; i++)
                {
                    // Pages are popped one at a time, and each pop is awaited before the next.
                    await nav.PopAsync(App.ANIMATE_NAV);
                }
            }
            else
            {
                // didnt find page of same type in stack.
                await nav.PushSingleAsync(page);
            }
        }
    }
}
