/*
 * Carries out the delivery list presenter's navigation on the Navigation stack of the view's
 * current page, and shows popups through App. The methods are async void, so callers can neither
 * await them nor see their failures. Only GoBack catches its errors.
 */
namespace GalvaTia
{
        using System;

        /// <summary>
        /// Opens the pages and messages used by the delivery list page.
        /// </summary>
        public class DeliveryListRouter : IDeliveryListRouter
        {
                private IDeliveryListView _view;

                public DeliveryListRouter(IDeliveryListView view)
                {
                        _view = view;
                }

                public void GoToHomePage()
                {
                        App.GoHome();
                }

                public async void GoToSettingsPage()
                {
                        await _view.CurrentPage.Navigation.PushSingleAsync(new SettingsPage());
                }

                public async void ActionGoToDeliveryPage(string deliveryGroupKey, string deliveryClientKey)
                {
                        await _view.CurrentPage.Navigation.PushSingleAsync(new DeliveryPage(deliveryGroupKey, deliveryClientKey));
                }

                public async void GoBack()
                {
                        try
                        {
                                // If popping fails, the error is tracked and the app falls back to
                                // its home page.
                                await _view.CurrentPage.Navigation.PopAsync();
                        }
                        catch (Exception ex)
                        {
                                App.TrackError(ex, "GoBack");
                                App.GoHome();
                        }
                }

                /// <summary>
                /// Both popup methods return before the popup is closed, since their callers cannot
                /// await them.
                /// </summary>
                public async void ShowMessageError(string message) => await App.PopUpErrMsg(message);
                public async void ShowMessage(string message) => await App.PopUpMsg(message);
        }
}
