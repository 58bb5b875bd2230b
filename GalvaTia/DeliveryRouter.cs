/*
 * Performs navigation for the delivery pages on the navigation stack of the view's current page.
 * Popup methods push an Rg.Plugins popup. Where a value is needed, they await the popup's Result
 * task, so the caller resumes only after the popup provides it. Errors from map popups and back
 * navigation are tracked, and a failed back navigation falls back to the home page.
 */
namespace GalvaTia
{
        using GalvaTia.Models;
        using Rg.Plugins.Popup.Extensions;
        using System;
        using System.Threading.Tasks;
        using Xamarin.Forms;

        public class DeliveryRouter : IDeliveryRouter
        {
                private IDeliveryView _view;
                public DeliveryRouter(IDeliveryView view)
                {
                        _view = view;
                }

                public void GoToHomePage()
                {
                        App.GoHome();
                }
                public async void GoToSettingsPage()
                {
                        var settingsPage = new SettingsPage();
                        await _view.CurrentPage.Navigation.PushSingleAsync(settingsPage);
                }
                public async void ActionGoToDeliveryPage(long idViaggio)
                {
                }

                public async Task<SignatureModel> OpenSignaturePage(SignatureModel sign, bool isEnabled)
                {
                        var page = new PopUpSignature(sign, isEnabled);
                        await _view.CurrentPage.Navigation.PushPopupAsync(page, GalvaTia.App.ANIMATE_NAV);
                        // Awaited after the push, so the returned task completes with whatever the
                        // popup sets as its result.
                        return await page.Result;
                }

                public async Task<SMSModel> OpenSMSPage(string defaultText, string defaultTelephone, SMSModel lastSms)
                {
                        var page = new PopUpSMS(defaultText, defaultTelephone, lastSms);
                        await _view.CurrentPage.Navigation.PushPopupAsync(page, GalvaTia.App.ANIMATE_NAV);
                        return await page.Result;
                }

                /// <summary>
                /// The note popup returns nothing, and the caller does not wait for it.
                /// </summary>
                public async void OpenNotePage(string note)
                {
                        var page = new PopUpInfo("Note", note, null);
                        await _view.CurrentPage.Navigation.PushPopupAsync(page, App.ANIMATE_NAV);
                }

                /// <summary>
                /// otherText defaults to null and enabled to true.
                /// </summary>
                public async Task<RetAnn> OpenAnnPage(string curWarningCode, string otherText = null, bool enabled = true)
                {
                        var page = new PopUpAnn(curWarningCode, otherText, enabled);
                        await _view.CurrentPage.Navigation.PushPopupAsync(page, GalvaTia.App.ANIMATE_NAV);
                        return await page.Result;
                }

                /// <summary>
                /// Push failures are tracked and swallowed, and the caller is not told.
                /// </summary>
                public async void OpenMapPage(double lat, double lon, string txt)
                {
                        try
                        {
                                var page = new PopUpMap(lat, lon, txt);
                                await _view.CurrentPage.Navigation.PushPopupAsync(page, GalvaTia.App.ANIMATE_NAV);
                        }
                        catch (Exception ex)
                        {
                                App.TrackError(ex, "OpenMapPage");
                                return;
                        }
                }

                public async void OpenMapPage(ClientModel client, string txt)
                {
                        try
                        {
                                var page = new PopUpMap(client, txt);
                                await _view.CurrentPage.Navigation.PushPopupAsync(page, GalvaTia.App.ANIMATE_NAV);
                        }
                        catch (Exception ex)
                        {
                                App.TrackError(ex, "OpenMapPage");
                                return;
                        }
                }


                /// <summary>
                /// If popping fails, the error is tracked and the app goes to the home page
                /// instead.
                /// </summary>
                public async void GoBack()
                {
                        try
                        {
                                await _view.CurrentPage.Navigation.PopAsync();
                        }
                        catch (Exception ex)
                        {
                                App.TrackError(ex, "GoBack");
                                App.GoHome();
                        }
                }

                /// <summary>
                /// Both run as async void, so the caller continues without waiting for the message
                /// popup to close.
                /// </summary>
                public async void ShowMessageError(string message) => await App.PopUpErrMsg(message);
                public async void ShowMessage(string message) => await App.PopUpMsg(message);



        }


}
