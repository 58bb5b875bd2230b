/*
 * Checks DataManager, SessionManager and the data-error mapping without driving the phone's
 * screens. Each test gets a fresh data folder from the constructor and seeds Preferences with a
 * serialized round list or session. It then builds a new DataManager or SessionManager and checks
 * what that instance restores from storage. The "phone" collection keeps these tests from running
 * in parallel with other tests in the same collection, since they set Android.Phone's static
 * DataDir. One test also starts the AS400 server, logs in, downloads the rounds and runs two
 * SendData passes against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GalvaTia.Models;
using GalvaTia.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>
    /// Rules the jobs rest on that run without the phone: the saved round list, the totals, the
    /// session and the mapping of data errors.
    /// </summary>
    [Collection("phone")]
    public class DataRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test points Android.Phone.DataDir at
        /// its own folder under the temp path, named with a new GUID. Files written there by one
        /// test are not seen by the next.
        /// </summary>
        public DataRulesTests()
        {
            Android.Phone.DataDir = Path.Combine(Path.GetTempPath(), "galvatia-test-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Builds one round for carrier V01 in which each (client, collo) pair becomes a parcel row
        /// numbered from 1 in list order. Two pairs with the same client are two parcels of that
        /// client; the first test expects them to form one stop holding both parcels.
        /// </summary>
        static DeliveryModel Round(string code, params (string client, string collo)[] parcels)
        {
            return new DeliveryModel
            {
                CodiceConsegna = code,
                CodiceVettore = "V01",
                CodiceFiliale = "MI",
                DescrVettore = "Trasporti Rossi",
                Colli = parcels.Select((p, i) => new PackingClientModel
                {
                    CodiceCliente = p.client,
                    DescrCliente = "Cliente " + p.client,
                    IndirCliente = "Via Roma 1",
                    CittaCliente = "Milano",
                    ProvCliente = "MI",
                    CapCliente = "20100",
                    NumCellulare = "3331234567",
                    NumeroRiga = i + 1,
                    CodiceCollo = p.collo,
                    OrarioConsegna = "103000",
                }).ToList()
            };
        }

        /// <summary>
        /// The round holds three parcels: 100 and 101 for client C1, and 200 for C2.
        /// </summary>
        [Fact]
        public void A_saved_round_list_is_restored_by_a_new_instance_with_its_lookups_and_totals()
        {
            var group = new DeliveryGroupViewModel(Round("0004567", ("C1", "100"), ("C1", "101"), ("C2", "200")));
            var first = group.Deliveries.Single(d => d.Client.CodiceCliente == "C1");
            // Only parcel 100 is marked delivered; parcel 101 stays open on the same stop.
            first.PackingList[0].STATE = EN_PACK_STATE.DELIVERED;
            var second = group.Deliveries.Single(d => d.Client.CodiceCliente == "C2");
            second.STATE = EN_DELIVER_STATE.NOTDELIVERED;
            // Saves the round list under the preference key that the new DataManager reads back.
            Preferences.Set("DeliveryGroupList", JsonConvert.SerializeObject(new List<DeliveryGroupViewModel> { group }));

            // A new instance has only the saved preferences to work from, so everything asserted
            // below comes from deserializing them.
            var manager = new DataManager();

            // With a single saved round it becomes current; its key is the carrier code, a space,
            // and the delivery code.
            Assert.Equal("V01 0004567", manager.CurrentDeliveryGroupKey);
            // The lookup by parcel code returns the round key and the stop key as a pair; an
            // unknown code gives null rather than an empty result.
            var keys = manager.GetGroupAndDelivery("101");
            Assert.Equal(new[] { "V01 0004567", first.DeliveryClientKey }, keys);
            Assert.Null(manager.GetGroupAndDelivery("999"));
            Assert.Equal(2, manager.GetDelivery(first.DeliveryClientKey).PackingList.Count);
            Assert.Equal(EN_PACK_STATE.DELIVERED, manager.GetDelivery(first.DeliveryClientKey).PackingList[0].STATE);
            // The totals count parcels: 100 is delivered (1), 200 sits on a stop marked
            // NOTDELIVERED (1), and 101 is still open (1), making 3 in all.
            Assert.Equal(3, manager.Tot);
            Assert.Equal(1, manager.TotDelivered);
            Assert.Equal(1, manager.TotNotDelivered);
            Assert.Equal(1, manager.TotToDeliver);
        }

        /// <summary>
        /// The stop is marked DELIVERED with only parcel 100 delivered. Parcel 101 then counts as
        /// not delivered rather than to deliver, giving totals of 1, 1 and 0.
        /// </summary>
        [Fact]
        public void Parcels_left_on_a_delivered_stop_count_as_not_delivered()
        {
            var group = new DeliveryGroupViewModel(Round("0004567", ("C1", "100"), ("C1", "101")));
            group.Deliveries[0].PackingList[0].STATE = EN_PACK_STATE.DELIVERED;
            group.Deliveries[0].STATE = EN_DELIVER_STATE.DELIVERED;
            Preferences.Set("DeliveryGroupList", JsonConvert.SerializeObject(new List<DeliveryGroupViewModel> { group }));

            var manager = new DataManager();

            Assert.Equal(1, manager.TotDelivered);
            Assert.Equal(1, manager.TotNotDelivered);
            Assert.Equal(0, manager.TotToDeliver);
        }

        [Fact]
        public void With_two_rounds_none_is_current_until_the_saved_choice_names_one()
        {
            var rounds = new List<DeliveryGroupViewModel>
            {
                new DeliveryGroupViewModel(Round("0000001", ("C1", "100"))),
                new DeliveryGroupViewModel(Round("0000002", ("C2", "200"))),
            };
            Preferences.Set("DeliveryGroupList", JsonConvert.SerializeObject(rounds));

            // With two saved rounds and no saved choice, no round is picked as current.
            Assert.Null(new DataManager().CurrentDeliveryGroup);

            // Naming the second round in the CurrentDeliveryGroupKey preference makes a new
            // DataManager pick it.
            Preferences.Set("CurrentDeliveryGroupKey", "V01 0000002");
            var manager = new DataManager();
            Assert.Equal("V01 0000002", manager.CurrentDeliveryGroupKey);
            // GetDelivery searches only the current round, so a stop of round 1 gives null.
            // GetGroupAndDelivery searches every round and still finds parcel 100 there.
            Assert.Null(manager.GetDelivery(rounds[0].Deliveries[0].DeliveryClientKey));
            Assert.Equal(new[] { "V01 0000001", rounds[0].Deliveries[0].DeliveryClientKey }, manager.GetGroupAndDelivery("100"));
        }

        [Fact]
        public void Data_errors_map_to_their_type_and_message()
        {
            // An HttpRequestException becomes an error outcome of type nointernet. Its message is
            // the title and the text joined with no separator, and its inner exception is an
            // InternetConnectionException.
            var internet = new HttpRequestException("down").ReturnDataException<string>();
            Assert.Equal(OutcomeEvents.error, internet.Event);
            Assert.Equal(DataException.Types.nointernet, internet.Error.Type);
            Assert.Equal(GenericExceptionErrors.DeviceInternetConnectionErrorTitle + GenericExceptionErrors.DeviceInternetConnectionErrorMessage, internet.Error.Message);
            Assert.IsType<InternetConnectionException>(internet.Error.InnerException);

            Assert.Equal(DataException.Types.invalidData, new NullReferenceException().ReturnDataException<string>().Error.Type);
            Assert.Equal(DataException.Types.timedOut, new TimeoutException().ReturnDataException<string>().Error.Type);
            Assert.Equal(DataException.Types.canceled, new TaskCanceledException().ReturnDataException<string>().Error.Type);
            // An InvalidOperationException gets the generic connection-error text.
            Assert.Equal("Errore di connessione", new InvalidOperationException().ReturnDataException<string>().Error.Message);
            // Types are matched exactly: a subclass falls through to the generic branch.
            Assert.Equal(DataException.Types.generic, new OperationCanceledException().ReturnDataException<string>().Error.Type);

            // A server error keeps the server's own text as the message and maps to the generic
            // type.
            var remote = new RemoteException(500, "Internal Server Error").ReturnDataException<string>();
            Assert.Equal(DataException.Types.generic, remote.Error.Type);
            Assert.Equal("Internal Server Error", remote.Error.Message);
        }

        [Fact]
        public async Task A_queued_stop_keeps_the_photo_already_sent_for_its_parcels_still_to_go_out()
        {
            var outDir = Path.Combine(Android.Phone.DataDir, "as400");
            // The server runs until the end of the test, when the using declaration disposes it.
            using var server = ServerProcess.As400(outDir);
            server.Start();
            var login = await RemoteDataManager.Instance.LoginDataService.DoLogin(new LoginViewModel { UserName = "mrossi", Password = "Consegne24" });
            // Saving the session with the login token lets the DataManager built next make
            // authorised requests.
            SessionManager.Instance.SaveSession(new UserModel("mrossi", login.Element.Access_token));
            var manager = new DataManager();
            Assert.Equal(OutcomeEvents.success, (await manager.LoadRemoteData()).Event);
            var keys = manager.GetGroupAndDelivery("100200300401");
            // Makes the round current so that GetDelivery, which searches only the current round,
            // finds the stop.
            manager.SetCurrentDeliveryGroup(keys[0]);
            var stop = manager.GetDelivery(keys[1]);

            // The first parcel and the stop's photo went out on an earlier pass; the server refuses
            // the third parcel, so the stop stays queued after this pass.
            var photo = Path.Combine(Android.Phone.DataDir, "0004567_C001_20261213101500.jpg");
            // Writes a real file, so the photo path set below points to something that exists.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Every parcel is delivered by scan (pick mode B).
            foreach (var pk in stop.PackingList)
            {
                pk.STATE = EN_PACK_STATE.DELIVERED;
                pk.PickMode = EN_PICK_MODE.B;
            }
            stop.PackingList[0].PhotoPath = photo;
            stop.PackingList[0].ComMediaState = EN_COM_STATE.SENT;
            stop.PackingList[0].ComState = EN_COM_STATE.SENT;
            stop.PackingList[2].CodiceCollo = "100200300601";
            stop.COMSTATE = EN_COM_STATE.TOSEND;
            await manager.SendData();

            // After the refused pass the stop stays queued, and the first parcel keeps both its
            // photo path and its sent media state.
            Assert.Equal(EN_COM_STATE.TOSEND, stop.COMSTATE);
            Assert.Equal(photo, stop.PackingList[0].PhotoPath);
            Assert.Equal(EN_COM_STATE.SENT, stop.PackingList[0].ComMediaState);

            // With a code the server accepts, the next pass sends the third parcel.
            stop.PackingList[2].CodiceCollo = "100200300403";
            await manager.SendData();
            var outcome = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path.Combine(outDir, "outcomes", "100200300403.json")));
            // The third parcel's outcome names the photo already sent with the first parcel, so a
            // photo sent on an earlier pass still goes out with the parcels sent later.
            Assert.Equal(Path.GetFileName(photo), outcome["nome_foto"]);
        }

        [Fact]
        public void A_saved_session_is_restored_and_cleaning_it_logs_out()
        {
            // The session is saved through one instance and read back through new ones, so only
            // what was stored survives.
            var session = new SessionManager();
            session.SaveSession(new UserModel("mrossi", "7F3A9C2E") { Fullname = "Mario Rossi" });

            var restored = new SessionManager();
            Assert.True(restored.GetLastSession());
            Assert.True(restored.IsUserLogged);
            // UserDataOut shows the full name given at save time.
            Assert.Equal("Mario Rossi", restored.UserDataOut);
            Assert.Equal("7F3A9C2E", restored.Token);
            Assert.Equal("Mario Rossi", restored.GetSavedSession("mrossi").Fullname);

            // Logging out clears the last session, so a new instance finds no logged-in user. The
            // per-user saved session for mrossi is still found.
            restored.CleanUserData();
            var afterLogout = new SessionManager();
            Assert.False(afterLogout.GetLastSession());
            Assert.False(afterLogout.IsUserLogged);
            Assert.NotNull(afterLogout.GetSavedSession("mrossi"));
        }
    }
}
