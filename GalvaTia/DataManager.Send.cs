/*
 * Pushes finished deliveries to the server, either once on demand or repeatedly from a 30-second
 * timer while any delivery has COMSTATE TOSEND. Send lets one run through at a time via
 * semaphoreSlimData, checks network access and the login token, and then runs SendingPackLoop
 * before SendingMediaLoop. The pack loop confirms each parcel not yet SENT, and the media loop
 * uploads the photo bytes of delivered parcels. Both mark single items SENT and save after each
 * success, so a run that stops halfway does not resend what already went through. A delivery is
 * marked SENT, and QueueChanged is raised, once its TotPackToSend and TotMediaToSend both reach
 * zero.
 */
using GalvaTia.Helpers;
using GalvaTia.Models;
using GalvaTia.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia
{
    public partial class DataManager
    {
        /// <summary>
        /// Set while a timer-started Send is running, so a tick that arrives before that send
        /// completes does not start another.
        /// </summary>
        public bool IsTimerRunning { get; private set; }
        /// <summary>
        /// True while the repeating timer is scheduled. It stops StartSending from scheduling a
        /// second timer.
        /// </summary>
        public bool IsTimerStarted { get; private set; }
        /// <summary>
        /// With sendnow true, one send runs at once and the timer starts only if deliveries are
        /// still queued afterwards. With false, only the timer is started.
        /// </summary>
        public async Task StartSending(bool sendnow = true)
        {
            if (sendnow)
            {
                await Send(true);
                if (TotDeliveryToSend == 0) return;
            }

            if (IsTimerStarted || TotDeliveryToSend == 0) return;

            IsTimerStarted = true;
            // The callback's return value decides whether Device.StartTimer fires again: the timer
            // repeats while TotDeliveryToSend is above zero and stops when the queue is empty.
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                try
                {
                    if (!IsTimerRunning)
                    {
                        IsTimerRunning = true;
                        // Send is started without awaiting, so the callback returns at once. The
                        // continuation runs whether the send succeeded or faulted, and it clears
                        // IsTimerRunning.
                        Send(true).ContinueWith((t) =>
                        {
                            IsTimerRunning = false;
                            IsTimerStarted = TotDeliveryToSend > 0;
                            return IsTimerStarted;
                        });
                    }

                    // This is evaluated before the started send finishes, so the timer keeps
                    // ticking as long as anything was queued when the tick ran.
                    IsTimerStarted = TotDeliveryToSend > 0;
                    return IsTimerStarted;
                }
                catch (Exception ex)
                {
                    App.TrackError(ex);
                    IsTimerStarted = TotDeliveryToSend > 0;
                    return IsTimerStarted;
                }
            });
        }

        /// <summary>
        /// Returns without taking the lock when nothing is queued. It checks again after acquiring
        /// the lock because a concurrent run may have emptied the queue in the meantime.
        /// </summary>
        async Task Send(bool IsTimerCalling = false)
        {
            if (TotDeliveryToSend == 0) return;

            await semaphoreSlimData.WaitAsync();

            try
            {
                if (TotDeliveryToSend == 0) return;

                // Without network or a valid token the run just ends; items stay TOSEND and a
                // later call retries them.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                    return;

                var checkToken = await RemoteDataManager.Instance.LoginDataService.CheckToken();
                if (checkToken.Event != OutcomeEvents.success)
                    return;

                // Parcel confirmations go first, so when the media loop runs its own completion
                // check it can mark a delivery SENT once its media are also done.
                await SendingPackLoop();
                await SendingMediaLoop();
            }
            catch (Exception ex)
            {
                LogActivity("ERR_SND_3", ex.ToString());
                App.TrackError(ex);
            }
            finally
            {
                // Released in finally, so an exception or an early return inside the try does not
                // leave later sends blocked.
                semaphoreSlimData.Release();
            }
        }

        private async Task SendingPackLoop()
        {
            var sendDataService = RemoteDataManager.Instance.SendDataService;

            try
            {
                foreach (var grp in DeliveryGroupList)
                {
                    // Only deliveries still queued with COMSTATE TOSEND are processed.
                    var dlvGroups2Send = grp.Deliveries.Where(d => d.COMSTATE == EN_COM_STATE.TOSEND);
                    foreach (var dlv in dlvGroups2Send)
                    {
                        if (dlv.PackingList != null && dlv.PackingList.Count > 0)
                        {
                            int totPackSent = 0;

                            #region Conferma consegna per ogni packing
                            #region parametri precompilati in delivery per mandare il dato nel packing e uno solo
                            // The photo name comes from the first parcel only, as in
                            // TakeDeliveryPhoto, and goes into the confirmation of every parcel of
                            // this delivery. It is null when that parcel has no photo.
                            string mainPhotoName = null;
                            if (!string.IsNullOrWhiteSpace(dlv.PackingList[0].PhotoPath))
                                mainPhotoName = Path.GetFileName(dlv.PackingList[0].PhotoPath);
                            #endregion

                            foreach (var pk in dlv.PackingList)
                            {
                                // Parcels already confirmed are skipped, so a retry after a
                                // partial run sends only the rest.
                                if (pk.ComState != EN_COM_STATE.SENT)
                                {
                                    // When TimeDelivered is blank, DataOraConsegna gets a fixed
                                    // literal instead of an empty value.
                                    DeliverComElement p = new DeliverComElement()
                                    {
                                        CodiceCollo = pk.CodiceCollo,
                                        CodiceConsegna = grp.DeliveryVector.CodiceConsegna,
                                        CodiceVettore = grp.DeliveryVector.CodiceVettore,
                                        DataOraConsegna = (string.IsNullOrWhiteSpace(pk.TimeDelivered)) ? "00010101000000" : pk.TimeDelivered,
                                        Latitudine = pk.Latitude,
                                        Longitudine = pk.Longitude,
                                        TipoPicking = pk.PickMode.ToString(),
                                        NumeroRiga = pk.NumeroRiga,
                                        NumTelSms = dlv.SMSNumber,
                                        NomeFoto = mainPhotoName,
                                        DataOraSms = dlv.SMSDateTime,
                                        CodiceAnomalia = dlv.CodiceAnomalia,
                                        TestoAnomalia = dlv.TestoAnomalia
                                    };

                                    var sendPack = await sendDataService.SendPackingCon(p);

                                    // Only a success event whose element reports Success marks the
                                    // parcel SENT. A null element or a non-success event is logged
                                    // as ERR_SND_1, and an element with Success false is not
                                    // logged; in each of these cases the parcel stays pending for
                                    // the next run.
                                    if (sendPack.Event == OutcomeEvents.success)
                                    {
                                        if (sendPack.Element == null)
                                        {
                                            LogActivity("ERR_SND_1", $"cod.collo:{ pk.CodiceCollo}");
                                            continue;
                                        }
                                        else if (sendPack.Element.Success)
                                        {
                                            LogActivity("OK_SND_CONFIRM", $"cod.collo:{ pk.CodiceCollo}");

                                            totPackSent++;
                                            pk.ComState = EN_COM_STATE.SENT;
                                            // Saving after each parcel keeps its SENT mark even if
                                            // a later send throws and ends the loop.
                                            SaveBk();
                                        }
                                    }
                                    else
                                    {
                                        LogActivity("ERR_SND_1", $"cod.collo:{ pk.CodiceCollo}");
                                    }
                                }
                            }
                            // The delivery counts its own pending parcels and media. When both
                            // counts are zero it leaves the queue, and QueueChanged reports the
                            // new queue length.
                            if (dlv.TotPackToSend == 0 && dlv.TotMediaToSend == 0)
                            {
                                dlv.COMSTATE = EN_COM_STATE.SENT;
                                SaveBk();
                                QueueChanged?.Invoke(TotDeliveryToSend);
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        private async Task SendingMediaLoop()
        {
            var sendDataService = RemoteDataManager.Instance.SendDataService;

            try
            {
                foreach (var gr in DeliveryGroupList)
                {
                    var dlvGroups2Send = gr.Deliveries.Where(d => d.COMSTATE == EN_COM_STATE.TOSEND);
                    foreach (var dlv in dlvGroups2Send)
                    {
                        if (dlv.PackingList != null)
                        {
                            int totMediaSent = 0;

                            #region Media Sending per ogni packing
                            foreach (var pk in dlv.PackingList)
                            {
                                // Photos are uploaded only for parcels in DELIVERED state that
                                // report media to send.
                                if (pk.STATE == EN_PACK_STATE.DELIVERED && pk.HasMediaToSend)
                                {
                                    if (!string.IsNullOrWhiteSpace(pk.PhotoPath) && File.Exists(pk.PhotoPath))
                                    {
                                        // The whole file is read into memory and sent under its
                                        // file name, the same name reported as NomeFoto in the
                                        // parcel confirmations.
                                        var bytes = File.ReadAllBytes(pk.PhotoPath);
                                        if (bytes != null && bytes.Length > 0)
                                        {
                                            LogActivity("SND_MEDIA", $"cod.Collo:{ pk.CodiceCollo } file:{ Path.GetFileName(pk.PhotoPath)} bytes:{ bytes.Length}");

                                            var sent = await sendDataService.SendMedia(Path.GetFileName(pk.PhotoPath), bytes);

                                            // As with confirmations, only a success event whose
                                            // element reports Success marks the media SENT. Other
                                            // outcomes leave it pending for a later run.
                                            if (sent.Event == OutcomeEvents.success)
                                            {
                                                if (sent.Element == null)
                                                {
                                                    LogActivity("ERR_SND_1", $"cod.Collo:{ pk.CodiceCollo}");
                                                    continue;
                                                }
                                                else if (sent.Element.Success)
                                                {
                                                    LogActivity("OK_SND_MEDIA", $"cod.collo:{ pk.CodiceCollo}");

                                                    totMediaSent++;
                                                    pk.ComMediaState = EN_COM_STATE.SENT;
                                                    SaveBk();
                                                }
                                            }
                                            else
                                            {
                                                LogActivity("ERR_SND_2", $"cod.Collo:{ pk.CodiceCollo}");
                                            }
                                        }
                                        else
                                        {
                                            // An empty file is not retried: the media request is
                                            // dropped by resetting ComMediaState to NULL, clearing
                                            // the path and saving.
                                            LogActivity("ERR_SND_3", $"cod.Collo:{ pk.CodiceCollo}");
                                            //se non ci sono dati nel file annulla comunque la richiesta e salva
                                            pk.ComMediaState = EN_COM_STATE.NULL;
                                            pk.PhotoPath = null;
                                            SaveBk();
                                        }
                                    }
                                    else  //manca il file, annulla e salva
                                    {
                                        // A missing file is handled the same way: the media
                                        // request is cancelled and saved instead of retried.
                                        LogActivity("ERR_SND_4", $"cod.Collo:{ pk.CodiceCollo}");
                                        pk.ComMediaState = EN_COM_STATE.NULL;
                                        pk.PhotoPath = null;
                                        SaveBk();
                                    }
                                }
                                else if (pk.HasMediaToSend)  //alert non mando la foto se lo stato è stato impostato erroneamente, annullando
                                {
                                    // A parcel flagged with media but not in DELIVERED state has
                                    // its media request cancelled, so that photo is not uploaded.
                                    LogActivity("ERR_SND_5", $"cod.Collo:{ pk.CodiceCollo}");
                                    pk.ComMediaState = EN_COM_STATE.NULL;
                                    pk.PhotoPath = null;
                                    SaveBk();
                                }
                            }

                            // Same completion check as in the pack loop, so a delivery whose last
                            // pending item was a photo is closed here.
                            if (dlv.TotMediaToSend == 0 && dlv.TotPackToSend == 0)
                            {
                                dlv.COMSTATE = EN_COM_STATE.SENT;
                                SaveBk();
                                QueueChanged?.Invoke(TotDeliveryToSend);
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        //scrittura dei log
        private void LogActivity(string eventName, string message)
        {
            App.TrackActivity(eventName, message);
        }
    }
}
