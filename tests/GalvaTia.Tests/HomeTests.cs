using System.IO;
using System.Threading;
using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>
    /// HomePage and DeliveryListPage: download the rounds, the totals, the delivery list with its
    /// pickers, and opening a stop, on the phone against the AS400 stand-in.
    /// </summary>
    public class HomeTests : PhoneTest
    {
        /// <summary>Logs in, downloads with the tile and opens the list from the "to deliver" tile.</summary>
        void OpenList()
        {
            LogIn();
            Phone.Tap("Scarica elenco consegne");
            // Waiting for the count of 12 makes sure the download has finished before the tile is
            // tapped.
            Phone.WaitFor("Da consegnare | 12");
            Phone.Tap("Da consegnare |");
            // "doc: 4" is the line the list shows once its stops are loaded, and the tests use it
            // as the sign that the list is ready.
            Phone.WaitFor("doc: 4");
        }

        /// <summary>Delivers C003's only parcel by hand and completes the stop, back on the list.</summary>
        void DeliverComo()
        {
            Phone.Tap("Como");
            Phone.WaitFor("== DeliveryPage");
            Phone.Tap("MANUALE");
            Phone.WaitFor("1/1");
            Phone.Tap("COMPLETA");
            Phone.WaitFor("Confermare la consegna?");
            Phone.Tap("Si");
            Phone.WaitFor("== DeliveryListPage");
        }

        /// <summary>Waits until the page is on top again, no popup or alert over it, and returns the screen.</summary>
        string WaitTop(string page)
        {
            // Polls for up to 50 × 200 ms = 10 s, asking for a new screen each time, until the
            // page title is the last "== " line, which means nothing is open over the page.
            for (int i = 0; i < 50 && Phone.Top != "== " + page + " =="; i++)
            {
                Thread.Sleep(200);
                Phone.Send("screen");
            }
            Assert.Equal("== " + page + " ==", Phone.Top);
            return Phone.Screen;
        }

        /// <summary>Replaces the AS400 stand-in by one answering from the given data.</summary>
        ServerProcess As400With(string data)
        {
            As400.Stop();
            var file = Path.Combine(Root, "data.json");
            File.WriteAllText(file, data);
            // The new server writes into the same AS400Out folder as the one it replaces, and the
            // test disposes it through `using`.
            var server = new ServerProcess("As400", 20601, "--data \"" + file + "\" --out \"" + AS400Out + "\"");
            server.Start();
            return server;
        }

        [Fact]
        public void The_tile_downloads_the_rounds_whose_totals_survive_a_restart()
        {
            LogIn();
            Phone.Tap("Scarica elenco consegne");
            var screen = Phone.WaitFor("Caricato | 12");
            Assert.Contains("Consegnate | 0", screen);
            Assert.Contains("Non consegnato | 0", screen);
            Assert.Contains("Da consegnare | 12", screen);
            // No round is current yet, so the round line does not appear.
            Assert.DoesNotContain("V01 0004567", screen);
            Assert.DoesNotContain("Scarica elenco consegne", screen);

            // The totals are read back from the phone's data folder, which Restart keeps.
            screen = Phone.Restart();
            Assert.StartsWith("== HomePage", screen);
            Assert.Contains("Caricato | 12", screen);
            Assert.Contains("Da consegnare | 12", screen);
        }

        [Fact]
        public void The_top_bar_refresh_downloads_after_asking_and_a_single_round_becomes_current()
        {
            using var server = As400With(@"{""users"": [{""username"": ""solo"", ""password"": ""Solo01"", ""fullname"": ""Sara Solo"", ""email"": ""s@x.it"",
                ""rounds"": [{""codice_consegna"": ""0009001"", ""codice_filiale"": ""MI"", ""codice_vettore"": ""V09"", ""descr_vettore"": ""Solo"",
                ""stops"": [{""codice_cliente"": ""C900"", ""descr_cliente"": ""Bar Sport"", ""indir_cliente"": ""Via Roma 1"", ""citta_cliente"": ""Lodi"",
                ""prov_cliente"": ""LO"", ""cap_cliente"": ""26900"", ""num_cellulare"": ""3331234567"", ""orario_consegna"": ""090000"",
                ""colli"": [{""numero_riga"": 1, ""codice_collo"": ""900100""}, {""numero_riga"": 2, ""codice_collo"": ""900101""}]}]}]}]}");
            LogIn("solo", "Solo01");

            Phone.Tap("(refreshWhite.png)");
            Phone.WaitFor("Aggiornare la lista?");
            Phone.Tap("No");
            Assert.Contains("Scarica elenco consegne", WaitTop("HomePage"));

            Phone.Tap("(refreshWhite.png)");
            Phone.WaitFor("Aggiornare la lista?");
            Phone.Tap("Si");
            var screen = Phone.WaitFor("Caricato | 2");
            Assert.Contains("Da consegnare | 2", screen);
            Assert.Contains("V09 0009001", screen);
        }

        [Fact]
        public void A_refusal_of_the_server_shows_its_message()
        {
            var data = File.ReadAllText(Path.Combine(ServerProcess.RepoRoot, "stubs", "As400", "data.json"));
            // The token lifetime in the data drops from 86400 to 8. The 9000 ms sleep that follows
            // lets it run out before the download is tapped.
            using var server = As400With(data.Replace("\"expires_in\": 86400", "\"expires_in\": 8"));
            LogIn();
            Thread.Sleep(9000);

            Phone.Tap("Scarica elenco consegne");
            Phone.WaitFor("Token non valido o scaduto");
            Phone.Tap("Ok");
            Assert.Contains("Scarica elenco consegne", WaitTop("HomePage"));
        }

        [Fact]
        public void While_a_delivery_waits_to_be_sent_the_download_is_refused()
        {
            OpenList();
            // With the network off, the completed delivery cannot be sent and stays queued. The
            // download refused at the end depends on that queue.
            Phone.Send("net off");
            DeliverComo();
            Phone.Tap("(back.png)");
            Phone.WaitFor("Consegnate | 1");
            // The network comes back before the refresh, so the refusal is caused by the queue and
            // not by a missing connection.
            Phone.Send("net on");

            Phone.Tap("(refreshWhite.png)");
            Phone.WaitFor("Aggiornare la lista?");
            Phone.Tap("Si");
            Phone.WaitFor("Coda di invio piena. Prima di scaricare i nuovi dati inviare da Settings");
        }

        [Fact]
        public void Each_total_tile_opens_the_delivery_list()
        {
            OpenList();
            foreach (var tile in new[] { "Caricato |", "Consegnate |", "Non consegnato |", "Da consegnare |" })
            {
                // Going back first brings each tile, including the first one, up from HomePage.
                Phone.Send("back");
                Phone.WaitFor("== HomePage");
                Phone.Tap(tile);
                Assert.Contains("Corso Venezia 12", Phone.WaitFor("doc: 4"));
            }
        }

        [Fact]
        public void The_round_picker_makes_a_round_current_and_back_returns_to_HomePage()
        {
            OpenList();
            // Index 1 of the round picker selects the second round. The list drops to two stops,
            // and that round is still current on HomePage after going back.
            Phone.Send("pick " + Phone.N("{0:V01 0004567") + " 1");
            var screen = Phone.WaitFor("doc: 2");
            Assert.Contains("Bergamo", screen);
            Assert.DoesNotContain("Corso Venezia", screen);

            Phone.Tap("(back.png)");
            Assert.Contains("V01 0004568", Phone.WaitFor("== HomePage"));
            Phone.Tap("Caricato |");
            Assert.Contains("Brescia", Phone.WaitFor("doc: 2"));
        }

        [Fact]
        public void The_state_picker_filters_the_stops_and_the_refresh_reloads_them()
        {
            OpenList();
            // The refresh on the list page asks for confirmation the same way the home page does,
            // and leaves the list with its four stops.
            Phone.Tap("(refreshWhite.png)");
            Phone.WaitFor("Aggiornare la lista?");
            Phone.Tap("Si");
            Assert.Contains("Corso Venezia 12", WaitTop("DeliveryListPage"));
            Phone.WaitFor("doc: 4");
            DeliverComo();

            // After Como is delivered, index 0 of the state picker leaves the other three stops,
            // index 1 leaves only Como, and index 2 shows all four.
            var screen = Phone.Send("pick " + Phone.N("Seleziona stato") + " 0");
            Assert.Contains("doc: 3", screen);
            Assert.DoesNotContain("Como", screen);
            screen = Phone.Send("pick " + Phone.N("Seleziona stato") + " 1");
            Assert.Contains("doc: 1", screen);
            Assert.Contains("Como", screen);
            Assert.Contains("doc: 4", Phone.Send("pick " + Phone.N("Seleziona stato") + " 2"));
        }

        [Fact]
        public void Tapping_a_stop_opens_its_DeliveryPage()
        {
            OpenList();
            Phone.Tap("Via Torino 44");
            var screen = Phone.WaitFor("== DeliveryPage");
            Assert.Contains("Farmacia San Babila snc", screen);
            Assert.Contains("300408", screen);
            // Only the parcels of the tapped stop appear: 300408 is shown and 300401, which
            // belongs to another stop, is not.
            Assert.DoesNotContain("300401", screen);
            Assert.Contains("0/1", screen);
            Assert.Contains("Via Torino 44- Milano (MI) 20123", Phone.Tap("(map)"));
        }
    }
}
