/*
 * Keeps a first-in, first-out queue of packing records waiting to be sent to the remote service,
 * and mirrors it to Preferences so that pending records survive a restart. Add enqueues records
 * and starts a 30-second timer. Each tick of the timer runs Send, which drains the queue in order
 * and stops at the first record that fails. Add, Send and DeleteAll each persist the queue with
 * SaveBk and report the new count through QueueChanged. Only Send takes the semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GalvaTia.Models;
using GalvaTia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia
{
    public class ComQueueManager
    {
        /// <summary>
        /// A semaphore with a count of one, so only one Send loop works on the queue at a time.
        /// </summary>
        private SemaphoreSlim semaphoreSlimData = new SemaphoreSlim(1, 1);
        private List<string> Log = new List<string>();
        /// <summary>
        /// The queue stays null when the stored backup is absent or empty. Add creates it lazily,
        /// and Count reports 0 while it is null.
        /// </summary>
        private Queue<PackingModel> ComQueue;
        public int Count => (ComQueue == null) ? 0 : ComQueue.Count;
        public bool IsTimerRunning { get; private set; } = false;
        public delegate void DlgQueueChanged(int counter);
        public event DlgQueueChanged QueueChanged;
        public ComQueueManager()
        {
            LoadBk();
        }
        /// <summary>
        /// Returns false for a null element, a blank CodiceCollo or an exception. It returns true
        /// even when an element with the same CodiceCollo is already queued, because that case is
        /// skipped silently. When startSending is false, the caller must start sending itself.
        /// </summary>
        public bool Add(DeliverComElement element, bool startSending = true)
        {
            try
            {
                if (element == null || string.IsNullOrWhiteSpace(element.CodiceCollo))
                    return false;

                if (ComQueue == null)
                    ComQueue = new Queue<PackingModel>();

                // Deduplicates by CodiceCollo, so adding the same parcel code twice leaves a
                // single entry.
                if (ComQueue.FirstOrDefault(e => e.CodiceCollo.Equals(element.CodiceCollo)) == null)
                {
                    // Stamps the element at enqueue time, so the stored date and time show when it
                    // was queued, not when it was sent.
                    element.Date = DateTime.Today.ToDateInt();
                    element.Time = DateTime.Now.ToTimeInt();
                    ComQueue.Enqueue(element);
                    SaveBk();
                    QueueChanged?.Invoke(ComQueue.Count);
                }

                if (startSending)
                    StartSending();

                return true;
            }
            catch (Exception ex) { App.TrackError(ex); }
            return false;
        }
        /// <summary>
        /// Returns null for a null or empty array. Otherwise it returns one result per element, in
        /// the same order. The timer is started once after all the elements have been added, not
        /// once per element.
        /// </summary>
        public bool[] Add(DeliverComElement[] elements)
        {
            if (elements == null || elements.Length == 0)
                return null;

            var ret = new bool[elements.Length];

            try
            {
                for (int n = 0; n < elements.Length; n++)
                {
                    ret[n] = Add(elements[n], false);
                }

                StartSending();
                return ret;
            }
            catch (Exception ex) { App.TrackError(ex); return ret; }
        }

        public async Task Send(bool IsTimerCalling = false)
        {
            // A quick exit before waiting on the semaphore. The count is checked again inside,
            // because another Send may have emptied the queue in the meantime.
            if (ComQueue.Count == 0)
                return;

            await semaphoreSlimData.WaitAsync();

            try
            {
                if (ComQueue.Count == 0)
                    return;

                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    App.TrackActivity("ComQueueManager.Send", "No connection");
                    return;
                }
                // The token is checked once per run. An expired or unverifiable token leaves the
                // queue untouched for the next timer tick.
                var RespCheckToken = await RemoteDataManager.Instance.LoginDataService.CheckToken();
                if (RespCheckToken.Event != OutcomeEvents.success)
                {
                    if (RespCheckToken.Element != null && !RespCheckToken.Element.Success)
                    {
                        App.TrackActivity("ComQueueManager.Send", "Token expired");
                        return;
                    }

                    App.TrackActivity("ComQueueManager.Send", "No token verification");
                    return;
                }
                var SendManager = RemoteDataManager.Instance.SendDataService;
                while (ComQueue.Count > 0)
                {
                    // Peek, not Dequeue: the element leaves the queue only after the server
                    // reports success. A failed element therefore stays at the head and is retried
                    // first, which keeps the order.
                    var element = ComQueue.Peek();

                    var resp = await SendManager.SendPackingCon(element);
                    if (resp.Event == OutcomeEvents.success)
                    {
                        if (resp.Element == null)
                        {
                            Log.Add("ERR_SND_1" + element.CodiceCollo);
                            break;
                        }
                        else if (resp.Element.Success)
                        {
                            // Dequeues before saving and setting the state, so the persisted
                            // backup never holds an element that was already confirmed.
                            ComQueue.Dequeue();
                            SaveBk();

                            DataManager.Instance.SetComState(element, EN_COM_STATE.SENT, true);
                            QueueChanged?.Invoke(ComQueue.Count);
                        }
                        else
                            break;
                    }
                    else
                    {
                        App.TrackActivity("ComQueueManager.Send", 
                            "err cod.collo: " + element.CodiceCollo);
                        break;
                    }
                }
            }
            catch (Exception ex) { Log.Add("ERR_SND_3"); App.TrackError(ex); }
            finally { semaphoreSlimData.Release(); }
        }

        /// <summary>
        /// Cancels any sending in progress on the remote side, then empties the queue and the
        /// in-memory log. SaveBk then stores null, so the backup is cleared as well.
        /// </summary>
        public void DeleteAll()
        {
            try
            {
                RemoteDataManager.Instance.DismissSendingData();
                ComQueue?.Clear();
                SaveBk();
                QueueChanged?.Invoke(Count);

                Log.Clear();
            }
            catch (Exception ex) { App.TrackError(ex); }
        }
        /// <summary>
        /// Device.StartTimer repeats while the callback returns true. The timer therefore keeps
        /// firing every 30 seconds until the queue is empty. The IsTimerRunning flag stops a second
        /// Send from starting while one is still running.
        /// </summary>
        private void StartSending()
        {
            if (IsTimerRunning || ComQueue.Count == 0) return;
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                try
                {
                    if (!IsTimerRunning)
                    {
                        IsTimerRunning = true;
                        // The flag is reset in the continuation, so the next tick can start a new
                        // Send only after this one finishes.
                        Send(true).ContinueWith(t => { IsTimerRunning = false; return (ComQueue.Count > 0); });
                    }
                    return (ComQueue.Count > 0);
                }
                catch (Exception ex) { App.TrackError(ex); return (ComQueue.Count > 0); }
            });
        }

        private void SaveBk()
        {
            // An empty queue is stored as null. LoadBk then skips it and leaves ComQueue null.
            string data = Count == 0 ? null : JsonConvert.SerializeObject(ComQueue.ToList()) ;

            Preferences.Set("ComQueue", data);
        }

        /// <summary>
        /// Called once from the constructor. Deserializing the list restores the original queue
        /// order, because the list was saved from front to back.
        /// </summary>
        private void LoadBk()
        {
            if (Preferences.ContainsKey("ComQueue"))
            {
                string data = Preferences.Get("ComQueue", null);

                if (!string.IsNullOrWhiteSpace(data))
                {
                    var q = JsonConvert.DeserializeObject<List<PackingModel>>(data);
                    ComQueue = q == null ? new Queue<PackingModel>() : new Queue<PackingModel>(q);
                }
            }
        }

    }
}
