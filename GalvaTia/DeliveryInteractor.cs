/*
 * Reloads delivery data from the remote source for a presenter and turns the outcome into one of
 * that presenter's success or error callbacks. The interactor holds only the output presenter
 * passed to its constructor. The success callback carries no data, so the loaded state stays in
 * DataManager.Instance for others to read.
 */
namespace GalvaTia
{
        using System;

        public class DeliveryInteractor : IDeliveryInteractor
        {
                IDeliveryOutputActionPresenter _presenter;
                public DeliveryInteractor(IDeliveryOutputActionPresenter presenter)
                {
                        _presenter = presenter;
                }

                /// <summary>
                /// Declared async void, so callers cannot await it. Completion is signalled only
                /// through the presenter callbacks.
                /// </summary>
                public async void GetDelivery()
                {
                        try
                        {
                                var outcome = await DataManager.Instance.LoadRemoteData();
                                
                                switch (outcome.Event)
                                {
                                        case OutcomeEvents.success:
                                                _presenter.ActionGetDeliveryEndedWithSuccess();
                                                break;

                                        case OutcomeEvents.error:
                                                switch (outcome.Error.Type)
                                                {
                                                        // Token or user errors log the user out and return
                                                        // before the presenter hears anything, so no error
                                                        // callback runs for them.
                                                        case DeliveryException.Types.invalidToken:
                                                        case DeliveryException.Types.invalidUser:
                                                                App.Logout();
                                                                return;
                                                        // Only generic errors are tracked. Error types not
                                                        // listed here skip the switch and reach the
                                                        // presenter untracked.
                                                        case DeliveryException.Types.generic:
                                                                App.TrackError(outcome.Error, "GetDelivery");
                                                                break;
                                                }
                                                _presenter.ActionGetDeliveryEndedWithError(outcome.Error);
                                                break;
                                }
                        }
                        catch (Exception e)
                        {
                                // Any thrown exception, including one raised while loading, is
                                // reported as a generic DeliveryException that carries only its
                                // message.
                                _presenter.ActionGetDeliveryEndedWithError(new DeliveryException(DeliveryException.Types.generic, e.Message));
                        }
                }
        }
}
