/*
 * Sits between the delivery list view, its router and its interactor. Navigation actions are
 * forwarded unchanged to the router. A refresh first asks for confirmation, then marks the page
 * busy and lets the interactor report back through the two ActionGetDeliveryListEnded methods.
 * Each path of a refresh ends by clearing the page's busy flag and calling the view's Refresh. The
 * constructor gives the router the same view and hands this presenter to the interactor as its
 * output.
 */
namespace GalvaTia
{
        using GalvaTia.Models;
        using System.Collections.ObjectModel;

        /// <summary>
        /// Handles actions of the delivery list page, routing navigation through
        /// DeliveryListRouter and loading through DeliveryListInteractor.
        /// </summary>
        public class DeliveryListPresenter : IDeliveryListDataPresenter, IDeliveryListInputActionPresenter, IDeliveryListOutputActionPresenter
        {
                private IDeliveryListView _view;
                private IDeliveryListRouter _router;
                /// <summary>
                /// Public field, so code outside can replace the interactor that the constructor
                /// builds.
                /// </summary>
                public IDeliveryListInteractor Interactor;

                public ObservableCollection<DeliveryModel> DeliveryList { get; set; }

                public DeliveryListPresenter(IDeliveryListView view)
                {
                        _view = view;
                        _router = new DeliveryListRouter(_view);
                        Interactor = new DeliveryListInteractor(this);
                }

                /// <summary>
                /// Saying yes marks the page busy and starts the download. GetDeliveryList is async
                /// void and returns at once, and its result comes back later through the Ended
                /// methods. Saying no only clears busy and refreshes the view.
                /// </summary>
                public async void ActionGetDeliveryList()
                {
                        if (await App.PopUpOkCancelMsg("Aggiornare la lista?", false))
                        {
                                _view.CurrentPage.IsBusy = true;
                                Interactor.GetDeliveryList();
                        }
                        else
                        {
                                _view.CurrentPage.IsBusy = false;
                                _view.Refresh();
                        }
                }

                public void ActionGetDeliveryListEndedWithSuccess()
                {
                        _view.CurrentPage.IsBusy = false;
                        _view.Refresh();
                }

                public void ActionGetDeliveryListEndedWithError(DeliveryException exception)
                {
                        _view.CurrentPage.IsBusy = false;
                        // A missing connection shows a fixed message, and a canceled load shows
                        // nothing. Every other type shows the exception's own message.
                        if (exception.Type == DeliveryException.Types.nointernet) _router.ShowMessageError("Nessuna connessione");
                        else if (exception.Type != DeliveryException.Types.canceled)
                                _router.ShowMessageError(exception.Message);
                        // The view is refreshed in every case, including a canceled load.
                        _view.Refresh();
                }

                public void ActionGoBack()
                {
                        _router.GoBack();
                }

                public void GoToSettingsPage()
                {
                        _router.GoToSettingsPage();
                }

                public void ActionGoToDeliveryPage(string deliveryGroupKey, string deliveryClientKey)
                {
                        _router.ActionGoToDeliveryPage(deliveryGroupKey, deliveryClientKey);
                }
        }
}
