/*
 * Drives the app's settings page and its sending queue through the Phone harness from PhoneTest,
 * the way a courier works: log in, download the round, deliver parcels by scanning, then act on
 * SettingsPage. Results are checked in the files the server writes under AS400Out and in the
 * phone's files under Phone.DataDir. The private helpers wrap repeated tap-and-wait sequences and
 * each one waits for known screen text before returning, so the next step starts on the expected
 * page. "net off/on" and As400.Pause/Resume hold deliveries in the queue before the page sends or
 * clears it.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>The jobs of SettingsPage and the sending queue, as a courier does them.</summary>
    public class SettingsTests : PhoneTest
    {
        /// <summary>
        /// Folder under the phone's data directory where photos taken on DeliveryPage are stored;
        /// the photo tests expect it to be empty once photos are deleted.
        /// </summary>
        string Media => Path.Combine(Phone.DataDir, "files", "Pictures", "ZalvavoMedia");

        /// <summary>
        /// Returns only once "Caricato" is on screen, so the round is loaded before any scan.
        /// </summary>
        void Download()
        {
            Phone.Tap("Scarica elenco consegne");
            Phone.WaitFor("Caricato");
        }

        /// <summary>Opens the stop by scanning, confirms the parcel by scanning, completes it.</summary>
        void Deliver(string code, bool photo = false)
        {
            // The same code is scanned twice: first to open the stop from HomePage, then on
            // DeliveryPage to confirm the parcel, and the test waits for "| ora:" before going on.
            Phone.Send("scan " + code);
            Phone.WaitFor("== DeliveryPage");
            Phone.Send("scan " + code);
            Phone.WaitFor("| ora:");
            if (photo)
            {
                // The photo path shown on screen contains ZalvavoMedia, which the wait checks
                // before the delivery is completed.
                Phone.Tap("(camera.png)");
                Phone.WaitFor("ZalvavoMedia");
            }
            Phone.Tap("COMPLETA");
            Confirm("Confermare la consegna?");
            Phone.WaitFor("== HomePage");
        }

        /// <summary>
        /// Checks the dialog's question text before answering Si, so a different dialog stops the
        /// test at the wait instead of being confirmed.
        /// </summary>
        void Confirm(string question)
        {
            Phone.WaitFor(question);
            Phone.Tap("Si");
        }

        /// <summary>
        /// Used where a reset or a server change has sent the phone back to LoginPage.
        /// </summary>
        void LogInAgain()
        {
            Phone.Type("<user>", "mrossi");
            Phone.Type("<password>", "Consegne24");
            Phone.Tap("LOGIN");
            Phone.WaitFor("== HomePage");
        }

        /// <summary>
        /// Returns the SettingsPage screen text so callers can assert on its counters, such as
        /// Clienti and Photo, directly.
        /// </summary>
        string OpenSettings()
        {
            Phone.Tap("(settings.png)");
            return Phone.WaitFor("== SettingsPage");
        }

        /// <summary>
        /// server names a subfolder such as "test", where the test environment's outcomes are
        /// written.
        /// </summary>
        string Outcome(string code, string server = "") => File.ReadAllText(Path.Combine(AS400Out, server, "outcomes", code + ".json"));

        [Fact]
        public void INVIA_and_the_retry_send_the_queue_each_parcel_with_its_round()
        {
            LogIn();
            Download();
            // With the network off the delivery cannot be sent and stays queued, which
            // SettingsPage counts as Clienti: 1.
            Phone.Send("net off");
            Deliver("100200300407", photo: true);
            Assert.Contains("Clienti: 1", OpenSettings());
            Phone.Send("net on");
            Phone.Tap("INVIA");
            Phone.WaitFor("Clienti: 0");
            // The photo name in the outcome starts with the round's code, and a single photo file
            // reaches the server.
            Assert.Contains("\"nome_foto\": \"0004567_C003_", Outcome("100200300407"));
            Assert.Single(Directory.GetFiles(Path.Combine(AS400Out, "photos")));

            // Server stopped (paused, so that it keeps the session): the delivery waits; the round 0004568 is chosen; the 30 s retry sends it
            // when the server is back, with its own round's codes, and the page follows the queue.
            Phone.Tap("(back.png)");
            As400.Pause();
            Deliver("100200300408");
            Phone.Tap("Caricato");
            Phone.WaitFor("== DeliveryListPage");
            // Switches the current round to 0004568, as the HomePage assertion checks, while the
            // queued delivery was made in round 0004567.
            Phone.Send("pick " + Phone.N("{0:V01 0004567") + " 1");
            Phone.Tap("(back.png)");
            Assert.Contains("V01 0004568", Phone.WaitFor("== HomePage"));
            Assert.Contains("Clienti: 1", OpenSettings());
            As400.Resume();
            // The wait limit is raised to 50 here so the automatic retry has time to run after
            // Resume.
            Phone.WaitFor("Clienti: 0", 50);
            var outcome = Outcome("100200300408");
            // The outcome carries the round the delivery was made in, not the round picked
            // afterwards, and no warnings.
            Assert.Contains("\"codice_consegna\": \"0004567\"", outcome);
            Assert.Contains("\"warnings\": []", outcome);
        }

        [Fact]
        public void CANCELLA_FOTO_deletes_every_photo()
        {
            LogIn();
            Download();
            Deliver("100200300407", photo: true);
            Assert.Contains("Photo: 1", OpenSettings());
            Phone.Tap("CANCELLA FOTO");
            Confirm("Cancellare tutte le foto?");
            Phone.WaitFor("Photo: 0");
            // Both the counter and the media folder must be empty after the confirmation.
            Assert.Empty(Directory.GetFiles(Media));

            // The stop does not show the deleted photo again after a restart.
            Phone.Restart();
            Phone.WaitFor("== HomePage");
            Phone.Send("scan 100200300407");
            // DeliveryPage must show no media path for the stop, so the stored delivery no longer
            // refers to the deleted file.
            Assert.DoesNotContain("ZalvavoMedia", Phone.WaitFor("== DeliveryPage"));
        }

        [Fact]
        public void RIPRISTINA_makes_every_delivery_to_deliver_and_empties_the_queue()
        {
            LogIn();
            Download();
            Phone.Send("net off");
            Deliver("100200300407");
            Assert.Contains("Clienti: 1", OpenSettings());
            // The queued delivery is discarded rather than sent: the queue empties with the
            // network still off, and HomePage then shows 12 parcels to deliver and none delivered.
            Phone.Tap("RIPRISTINA");
            Confirm("Ripristinare i dati?");
            Phone.WaitFor("Clienti: 0");
            Phone.Tap("(back.png)");
            var home = Phone.WaitFor("== HomePage");
            Assert.Contains("Consegnate | 0", home);
            Assert.Contains("Da consegnare | 12", home);
        }

        [Fact]
        public void RESET_deletes_user_rounds_and_photos()
        {
            LogIn();
            Download();
            Deliver("100200300407", photo: true);
            OpenSettings();
            // Reset clears the photos, the user and the rounds: back leads to LoginPage, a restart
            // still opens LoginPage, and after logging in again the download button is offered
            // because no round is stored.
            Phone.Tap("RESET");
            Confirm("Cancellare i dati nel dispositivo?");
            Phone.WaitFor("Photo: 0");
            Phone.Tap("(back.png)");
            Phone.WaitFor("== LoginPage");
            Assert.Empty(Directory.GetFiles(Media));
            Assert.StartsWith("== LoginPage", Phone.Restart());
            LogInAgain();
            Assert.Contains("Scarica elenco consegne", Phone.Screen);
        }

        [Fact]
        public void The_test_server_choice_clears_the_session_and_survives_a_restart()
        {
            LogIn();
            Download();
            OpenSettings();
            var lines = Phone.Screen.Split('\n').ToList();
            // Finds the "Srv Test" label and takes the check box id in brackets from the line
            // above it; for a line "[7] x", Split(']')[0] gives "[7", and TrimStart('[') leaves
            // "7".
            Phone.Send("check " + lines[lines.FindIndex(l => l.Trim() == "Srv Test") - 1].Split(']')[0].Trim().TrimStart('['));
            Phone.Tap("(back.png)");
            Phone.WaitFor("== LoginPage");
            LogInAgain();
            // After the server change the earlier round is gone, and the banner marks the test
            // environment.
            Assert.DoesNotContain("Caricato", Phone.Screen);
            Assert.Contains("AMBIENTE DI TEST", Phone.Screen);
            Download();

            // Quitting and starting again checks that the server choice is stored; the delivery
            // made afterwards is written to the test folder with server set to test.
            Phone.Quit();
            Assert.Contains("AMBIENTE DI TEST", Phone.Start());
            Deliver("100200300407");
            Phone.WaitFor("Consegnate | 1");
            Assert.Contains("\"server\": \"test\"", Outcome("100200300407", "test"));
        }

        [Fact]
        public void Scanner_category_GPS_accuracy_and_interval_are_kept_and_used()
        {
            Phone.Start();
            OpenSettings();
            // Fields are addressed by their current values: the scanner intent category is
            // replaced, the GPS accuracy picker is set to its entry 2, and the interval 30 is
            // changed to 12.
            Phone.Type("<> android.intent.category.DEFAULT", "it.test.CAT");
            Phone.Send("pick " + Phone.N("{0:MEDIA") + " 2");
            Phone.Type("<> 30", "12");
            Phone.Quit();

            LogIn();
            // The values are checked in the log written by the next run: the scan receiver is
            // registered with the new category, and 12 becomes an update interval of 12000 ms.
            var log = File.ReadAllLines(Path.Combine(Phone.DataDir, "phone.log"));
            Assert.EndsWith("cat=[it.test.CAT]}", log.Last(l => l.Contains("registered GalvaTia.Droid.BarcodeScanReceiver")));
            Assert.Contains("updates every 12000 ms", log.Last(l => l.Contains("gps: updates every")));
            var screen = OpenSettings();
            Assert.Contains("<> it.test.CAT", screen);
            Assert.Contains("MIGLIORE {0:MEDIA", screen);
            Assert.Contains("<> 12", screen);

            // The position asked for on DeliveryPage is of the best accuracy (3 m).
            Phone.Tap("(back.png)");
            Download();
            Phone.Send("scan 100200300407");
            Phone.WaitFor("== DeliveryPage");
            // The sleep gives the location request time to be written to last-location.txt, whose
            // trimmed text ends with the accuracy after a semicolon.
            Thread.Sleep(1000);
            Assert.EndsWith(";3", File.ReadAllText(Path.Combine(Phone.DataDir, "last-location.txt")).Trim());
        }

        [Fact]
        public void The_device_information_is_shown_and_refreshed()
        {
            Phone.Start();
            var screen = OpenSettings();
            Assert.Contains("Dispositivo: TC21", screen);
            Assert.Contains("Versione OS: 11.0 Man: Zebra Technologies", screen);
            Assert.Contains("Versione App: 1.0 (1)", screen);
            Assert.Contains("GPS loc: 45.464 9.19", screen);
            Assert.Contains("Photo: 0", screen);
            // The gps command moves the simulated position, and tapping the refresh icon brings
            // the new coordinates onto the page.
            Phone.Send("gps 41.9 12.5");
            Phone.Tap("(refresh.png)");
            Phone.WaitFor("GPS loc: 41.9 12.5");
        }
    }
}
