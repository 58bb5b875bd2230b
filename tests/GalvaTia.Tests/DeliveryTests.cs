/*
 * Drives the running app through PhoneTest's Phone helper, reading the screen text it prints. Each
 * test logs in, downloads mrossi's rounds and opens stops by scanning parcel codes. It then checks
 * the JSON outcome files that the AS400 server writes under AS400Out/outcomes, one file per parcel
 * code. Each step waits for a screen marker such as "== DeliveryPage" or a count like "1/3" before
 * sending the next command, so the commands do not run ahead of the app.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>
    /// The jobs of DeliveryPage that scan, confirm, undo, complete and set a non-delivery reason,
    /// driven through the phone against the AS400 stand-in (mrossi's round V01 0004567).
    /// </summary>
    public class DeliveryTests : PhoneTest
    {
        /// <summary>
        /// The download is done once the home page shows 12 parcels to deliver.
        /// </summary>
        void Download()
        {
            LogIn();
            Phone.Tap("Scarica elenco consegne");
            Phone.WaitFor("Da consegnare | 12");
        }

        /// <summary>
        /// Scanning a code away from the DeliveryPage opens the stop that holds that parcel; the
        /// method returns the screen text of that page.
        /// </summary>
        string Open(string code)
        {
            Phone.Send("scan " + code);
            return Phone.WaitFor("== DeliveryPage");
        }

        /// <summary>The MANUALE or ANN button printed under a parcel's row.</summary>
        string TapUnder(string code) => Phone.Send("tap " + (Phone.N(code) + 1));

        /// <summary>
        /// Polls every 200 ms for up to 20 seconds until the parcel's outcome file appears. It then
        /// waits another 200 ms before parsing, so the file is not read while it is still being
        /// written.
        /// </summary>
        JsonElement Outcome(string code)
        {
            var file = Path.Combine(AS400Out, "outcomes", code + ".json");
            for (var end = DateTime.UtcNow.AddSeconds(20); !File.Exists(file); Thread.Sleep(200))
                Assert.True(DateTime.UtcNow < end, "no outcome for " + code);
            Thread.Sleep(200);
            return JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        }

        /// <summary>
        /// GetProperty throws when the field is missing, so a missing outcome field fails the test.
        /// </summary>
        static string S(JsonElement o, string name) => o.GetProperty(name).GetString();

        [Fact]
        public void A_scan_outside_a_DeliveryPage_opens_the_stop_of_its_parcel()
        {
            // An unknown code shows "Non trovato!", which must be dismissed before the next scan.
            Download();
            Phone.Send("scan 999000111222");
            Phone.WaitFor("Non trovato!");
            Phone.Tap("Ok");

            var screen = Open("100200300405");
            Assert.Contains("Ferramenta Brambilla", screen);
            Assert.Contains("0/3", screen);

            Phone.Send("back");
            Phone.WaitFor("== HomePage");
            Phone.Send("scan 100200300501");
            // A parcel of the other downloaded round is not opened; the app warns with that
            // round's key instead.
            Phone.WaitFor("Attenzione! Il pacco appartiene al giro: V01 0004568");
        }

        [Fact]
        public void A_scan_on_the_DeliveryPage_confirms_its_parcel()
        {
            Download();
            Open("100200300401");
            var log = Path.Combine(Phone.DataDir, "phone.log");
            // Opening a stop by scanning one of its parcels neither plays the beep nor confirms
            // that parcel.
            Assert.DoesNotContain("sound: raw/BIP", File.ReadAllText(log));

            Phone.Send("scan 100200300402");
            var screen = Phone.WaitFor("1/3");
            // A confirmed row shows the time and the position of the confirmation, and gains an
            // ANN button on the line below it.
            Assert.Matches(@"300402 \| ora:\d\d:\d\d  Lat: 45\.464  Lon: 9\.19\n\s+\[\d+\] ANN", screen);
            Assert.Contains("sound: raw/BIP", File.ReadAllText(log));

            Phone.Send("scan 100200300407");
            // A parcel of a different stop is rejected on this page.
            Phone.WaitFor("Collo non appartenente a questa consegna");
        }

        [Fact]
        public void A_parcel_is_confirmed_by_hand_and_undone_by_ANN_or_a_long_press()
        {
            Download();
            Open("100200300401");
            TapUnder("300403");
            Phone.WaitFor("1/3");

            Phone.Tap("ANN");
            Phone.WaitFor("Cancellare lo stato di consegnata?");
            Assert.Contains("1/3", Phone.Tap("No"));

            // A long press on the parcel's row asks the same question as ANN; answering Si clears
            // the parcel back to 0/3 and removes its ANN button.
            Phone.Send("hold " + Phone.N("300403"));
            Phone.WaitFor("Cancellare lo stato di consegnata?");
            Phone.Tap("Si");
            var screen = Phone.WaitFor("0/3");
            Assert.DoesNotContain("ANN", screen);
        }

        [Fact]
        public void COMPLETA_delivers_a_stop_whole_or_in_part_and_sends_each_parcel()
        {
            Download();
            Open("100200300401");
            Phone.Send("scan 100200300401");
            Phone.Send("scan 100200300402");
            TapUnder("300403");
            Phone.WaitFor("3/3");
            Phone.Tap("COMPLETA");
            Phone.WaitFor("Confermare la consegna?");
            Phone.Tap("Si");
            Phone.WaitFor("== HomePage");

            var o = Outcome("100200300401");
            // Scanned parcels go out with pick mode B, the position of the confirmation, and an
            // empty anomaly code.
            Assert.Equal(("0004567", "V01", "B", "45.4642035", "9.189982", ""),
                (S(o, "codice_consegna"), S(o, "codice_vettore"), S(o, "tipo_picking"), S(o, "latitudine"), S(o, "longitudine"), S(o, "codice_anomalia")));
            // The delivery time is 14 digits (yyyyMMddHHmmss) beginning with 20.
            Assert.Matches(@"^20\d{12}$", S(o, "data_ora_consegna"));
            // The parcel confirmed by hand goes out with pick mode M.
            Assert.Equal("M", S(Outcome("100200300403"), "tipo_picking"));

            Open("100200300404");
            Phone.Send("scan 100200300404");
            Phone.WaitFor("1/3");
            Phone.Tap("COMPLETA");
            // A partial delivery cannot be completed until an anomaly is chosen.
            Phone.WaitFor("E' necessario inserire un'anomalia nella consegna!");
            Phone.Tap("Ok");
            Phone.Tap("(warning)");
            Phone.WaitFor("== popup PopUpAnn");
            // The checkbox is printed on the row after its label, hence the added 1.
            Phone.Send("check " + (Phone.N("Cliente Assente") + 1));
            Phone.Tap("(check.png)");
            Phone.Tap("COMPLETA");
            Phone.WaitFor("NON SONO STATI SCANSIONATI TUTTI I COLLI");
            Phone.Tap("CONFERMA CONSEGNA PARZIALE");
            Phone.WaitFor("== HomePage");

            o = Outcome("100200300404");
            Assert.Equal(("B", "CA"), (S(o, "tipo_picking"), S(o, "codice_anomalia")));
            o = Outcome("100200300405");
            // The unscanned parcel 405 goes out with the zero date, pick mode X and latitude 0,
            // and carries the stop's anomaly CA.
            Assert.Equal(("00010101000000", "X", "0", "CA"),
                (S(o, "data_ora_consegna"), S(o, "tipo_picking"), S(o, "latitudine"), S(o, "codice_anomalia")));
            // Four parcels are delivered: three on the first stop and 404 on the second.
            Phone.WaitFor("Consegnate | 4");
        }

        [Fact]
        public void A_non_delivery_reason_stays_on_the_stop_over_a_restart_and_goes_out_with_its_parcels()
        {
            Download();
            Open("100200300407");
            Phone.Tap("(warning)");
            Phone.WaitFor("== popup PopUpAnn");
            Phone.Send("check " + (Phone.N("Altro") + 1));
            Phone.Type("<>", "cancello chiuso");
            Phone.Tap("(check.png)");
            Phone.Send("back");
            Phone.WaitFor("== HomePage");
            Phone.Restart();
            Phone.WaitFor("== HomePage");

            Open("100200300407");
            Phone.Tap("(warning)");
            var screen = Phone.WaitFor("== popup PopUpAnn");
            // The chosen reason and its free text survive the restart, so they are saved with the
            // stop.
            Assert.Matches(@"Altro\n\s+\[\d+\] \[x\]", screen);
            Assert.Contains("cancello chiuso", screen);
            Phone.Tap("(cancel.png)");

            Phone.Tap("COMPLETA");
            Phone.WaitFor("NESSUN COLLO SCANSIONATO");
            Phone.Tap("CONSEGNA NON EFFETTUATA");
            Phone.WaitFor("== HomePage");
            var o = Outcome("100200300407");
            // With no parcel scanned, the parcel goes out undelivered with the code AL and the
            // typed text.
            Assert.Equal(("00010101000000", "X", "AL", "cancello chiuso"),
                (S(o, "data_ora_consegna"), S(o, "tipo_picking"), S(o, "codice_anomalia"), S(o, "testo_anomalia")));
            Phone.WaitFor("Non consegnato | 1");
        }

        [Fact]
        public void A_stop_completed_offline_stays_queued_over_a_restart_and_is_sent()
        {
            Download();
            Open("100200300407");
            // The scanned and confirmed timestamps bracket the moment of the scan at one-second
            // resolution.
            var scanned = DateTime.Now.ToString("yyyyMMddHHmmss");
            Phone.Send("scan 100200300407");
            Phone.WaitFor("1/1");
            var confirmed = DateTime.Now.ToString("yyyyMMddHHmmss");
            Phone.Send("net off");
            Phone.Tap("COMPLETA");
            Phone.WaitFor("Confermare la consegna?");
            Phone.Tap("Si");
            Phone.WaitFor("== HomePage");
            // With the network off, nothing reaches the server when the stop is completed.
            Assert.False(File.Exists(Path.Combine(AS400Out, "outcomes", "100200300407.json")));

            // Waiting a second means a timestamp taken at the restart would fall after the
            // confirmed time.
            Thread.Sleep(1000);
            Phone.Restart();
            Phone.WaitFor("== HomePage");
            var outcome = Outcome("100200300407");
            Assert.Equal("B", S(outcome, "tipo_picking"));
            // The parcel goes out with the time it was confirmed, not the time of the restart.
            var sent = S(outcome, "data_ora_consegna");
            // An ordinal comparison works here because fixed-width yyyyMMddHHmmss texts sort in
            // time order.
            Assert.True(string.CompareOrdinal(scanned, sent) <= 0 && string.CompareOrdinal(sent, confirmed) <= 0, sent);
        }
    }
}
