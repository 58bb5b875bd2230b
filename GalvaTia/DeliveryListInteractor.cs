/*
 * Downloads the delivery list through DataManager and reports the outcome to the presenter through
 * one callback: success, or error with a DeliveryException. An invalid token or user ends the
 * session instead, and the presenter gets no callback for it. Any exception thrown during the
 * download becomes a generic DeliveryException for the presenter.
 */
namespace GalvaTia
{
        using System;

        /// <summary>
        /// Downloads the rounds and reports the outcome to the delivery list presenter.
        /// </summary>
        public class DeliveryListInteractor : IDeliveryListInteractor
        {
                IDeliveryListOutputActionPresenter _presenter;

                public DeliveryListInteractor(IDeliveryListOutputActionPresenter presenter)
                {
                        _presenter = presenter;
                }

                /// <summary>
                /// The method is async void, so the caller gets no task to await. Results arrive
                /// only through the presenter callbacks, and the try/catch keeps exceptions inside
                /// the method.
                /// </summary>
                public async void GetDeliveryList()
                {
                        try
                        {
                                var outcome = await DataManager.Instance.LoadRemoteData();

                                switch (outcome.Event)
                                {
                                        case OutcomeEvents.success:
                                                _presenter.ActionGetDeliveryListEndedWithSuccess();
                                                break;

                                        case OutcomeEvents.error:
                                                switch (outcome.Error.Type)
                                                {
                                                        // An authentication failure logs the user out and
                                                        // returns before any presenter callback.
                                                        case DeliveryException.Types.invalidToken:
                                                        case DeliveryException.Types.invalidUser:
                                                                App.Logout();
                                                                return;
                                                        // Only generic errors are tracked. All other types,
                                                        // such as nointernet or canceled, go straight to the
                                                        // presenter, which chooses what to show.
                                                        case DeliveryException.Types.generic:
                                                                App.TrackError(outcome.Error, "GetDeliveryList");
                                                                break;
                                                }
                                                _presenter.ActionGetDeliveryListEndedWithError(outcome.Error);
                                                break;
                                }
                        }
                        catch (Exception e)
                        {
                                // Only the message text is passed on; the caught exception itself
                                // is not kept as an inner exception.
                                _presenter.ActionGetDeliveryListEndedWithError(new DeliveryException(DeliveryException.Types.generic, e.Message));
                        }
                }
        }
}
