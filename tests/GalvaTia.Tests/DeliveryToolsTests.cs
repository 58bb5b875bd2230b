using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>The tools of a DeliveryPage: signature, SMS, photo, map, notes, agent, parcel details, GPS.</summary>
    public class DeliveryToolsTests : PhoneTest
    {
        /// <summary>
        /// Read fresh on each use, so an assert sees every line the phone has written up to that
        /// moment.
        /// </summary>
        string PhoneLog => File.ReadAllText(Path.Combine(Phone.DataDir, "phone.log"));

        /// <summary>Logs in, downloads the rounds and opens the stop whose row holds the text.</summary>
        void OpenStop(string stop, bool login = true)
        {
            // Passing false assumes the phone is already running with the rounds downloaded, as it
            // is after a restart or after the test's own login.
            if (login)
            {
                LogIn();
                Phone.Tap("Scarica elenco consegne");
            }
            Phone.WaitFor("Da consegnare |");
            Phone.Tap("Da consegnare |");
            Phone.WaitFor("== DeliveryListPage");
            Phone.Tap(stop);
            Phone.WaitFor("== DeliveryPage");
        }

        /// <summary>Waits until the page is on top again, no popup or alert over it.</summary>
        void WaitPage()
        {
            // Polls for up to 50 × 200 ms = 10 s, and sends "screen" each time because Top only
            // changes when the phone prints a new screen.
            for (int i = 0; i < 50 && Phone.Top != "== DeliveryPage =="; i++)
            {
                Thread.Sleep(200);
                Phone.Send("screen");
            }
            Assert.Equal("== DeliveryPage ==", Phone.Top);
        }

        /// <summary>Confirms C001's three parcels by hand, completes the stop and reads the first parcel's outcome.</summary>
        JsonElement CompleteAndRead()
        {
            // Waits for 1/3, then 2/3, then 3/3 after each tap, so that no tap lands before the
            // previous one has been counted.
            for (int i = 1; i <= 3; i++)
            {
                Phone.Tap("MANUALE");
                Phone.WaitFor(i + "/3");
            }
            Phone.Tap("COMPLETA");
            Phone.WaitFor("Confermare la consegna?");
            Phone.Tap("Si");
            // The outcome is written by the server process, not by the phone, so its arrival is
            // polled for up to 100 × 200 ms = 20 s.
            var file = Path.Combine(AS400Out, "outcomes", "100200300401.json");
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(200);
            return JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        }

        [Fact]
        public void A_signature_is_kept_across_a_restart_and_cancel_keeps_it()
        {
            OpenStop("Corso Venezia");
            Phone.Tap("FIRMA");
            // Three points in one draw command give a single stroke, which is the stroke count
            // checked after the restart.
            Phone.Send("draw " + Phone.N("signature pad") + " 10,10 50,60 90,20");
            Phone.Tap("(check.png)");
            // The star after FIRMA is how the page shows that a signature is stored.
            Phone.WaitFor("FIRMA *");

            Phone.Restart();
            OpenStop("Corso Venezia", false);
            Phone.Tap("FIRMA *");
            Assert.Contains("(signature pad, 1 strokes)", Phone.Screen);
            // A second stroke that is drawn and then cancelled must leave the stored count at 1.
            Phone.Send("draw " + Phone.N("signature pad") + " 5,5 6,6");
            Phone.Tap("(cancel.png)");
            Phone.Tap("FIRMA *");
            Assert.Contains("(signature pad, 1 strokes)", Phone.Screen);
        }

        [Fact]
        public void An_sms_goes_through_the_composer_and_out_with_the_parcels()
        {
            OpenStop("Corso Venezia");
            Phone.Tap("(sms)");
            Assert.Contains("<> 3331234567", Phone.Screen);
            Assert.Contains("<> TalneRio. Gentile Cliente, le confermiamo che la consegna 0004567", Phone.Screen);
            // The shortened number has to be refused before the valid one is typed over it.
            Phone.Type("3331234567", "33312345");
            Phone.Tap("(check.png)");
            Phone.WaitFor("inserire un numero di telefono valido!");
            Phone.Tap("Ok");
            Phone.Type("33312345", "3339876543");
            Phone.Tap("(check.png)");
            WaitPage();
            // The outbox line holds the number, a tab and then the text.
            Assert.StartsWith("3339876543\tTalneRio. Gentile Cliente", File.ReadAllText(Path.Combine(Phone.DataDir, "sms-outbox.txt")));

            var outcome = CompleteAndRead();
            Assert.Equal("3339876543", outcome.GetProperty("numero_tel_sms").GetString());
            // Fourteen digits in a row, with no separators.
            Assert.Matches(@"^\d{14}$", outcome.GetProperty("data_ora_sms").GetString());
        }

        [Fact]
        public void A_photo_is_viewed_deleted_taken_again_and_sent_with_the_delivery()
        {
            OpenStop("Corso Venezia");
            Phone.Tap("(camera.png)");
            Phone.WaitFor(".jpg)");
            // Takes the text between the last '(' before ".jpg)" and that marker, then adds ".jpg"
            // back. For "(/d/p/a.jpg)" this gives "/d/p/a.jpg", the path that must be gone after
            // the delete.
            var first = Phone.Screen.Split(".jpg)")[0].Split('(')[^1] + ".jpg";
            Phone.Tap(".jpg)");
            Phone.WaitFor("== popup PopUpImage");
            Phone.Tap("(trash.png)");
            Phone.Tap("Si");
            WaitPage();
            Assert.DoesNotContain(".jpg", Phone.Screen);
            Assert.False(File.Exists(first));

            Phone.Tap("(camera.png)");
            Phone.WaitFor(".jpg)");
            var name = CompleteAndRead().GetProperty("nome_foto").GetString();
            Assert.StartsWith("0004567_C001_", name);
            var photo = Path.Combine(AS400Out, "photos", name);
            for (int i = 0; i < 100 && !File.Exists(photo); i++)
                Thread.Sleep(200);
            var bytes = File.ReadAllBytes(photo);
            // FF D8 are the first two bytes of any JPEG, so the file that arrived is an image and
            // not an empty placeholder.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes[..2]);
        }

        [Fact]
        public void The_map_pins_the_client_and_opens_the_map_app_there()
        {
            OpenStop("Monza");
            Phone.Tap("(map)");
            Phone.WaitFor("pin Ferramenta Brambilla srl, Via Italia 23- Monza (MB) 20900");
            Phone.Tap("APRI APP");
            Assert.Contains("map: geo:45.5845001,9.2744485", PhoneLog);
        }

        [Fact]
        public void Notes_show_and_the_agent_number_dials()
        {
            OpenStop("Corso Venezia");
            Phone.Tap("(note)");
            Assert.Contains("Consegnare al banco farmaci", Phone.WaitFor("== popup PopUpInfo: Note"));
            Phone.Tap("OK");
            Phone.Tap("(user)");
            Assert.Contains("Giorgio Colombo", Phone.WaitFor("== popup PopUpInfo: Contatto Agente"));
            Phone.Tap("3479876543");
            Assert.Contains("dial: 3479876543", PhoneLog);
        }

        [Fact]
        public void Tapping_a_parcel_shows_its_details()
        {
            OpenStop("Corso Venezia");
            Phone.Tap("300402");
            var popup = Phone.WaitFor("== popup DeliveryDetailsPartialView");
            Assert.Contains("100200300402", popup);
            Assert.Contains("Riga: 2", popup);
            Phone.Tap("CHIUDI");
            WaitPage();
        }

        [Fact]
        public void With_the_gps_off_the_page_asks_and_opens_the_location_settings()
        {
            LogIn();
            Phone.Tap("Scarica elenco consegne");
            Phone.WaitFor("Da consegnare |");
            Phone.Send("gps off");
            OpenStop("Corso Venezia", false);
            Phone.WaitFor("Attenzione GPS disabilitato! Abilitare?");
            Phone.Tap("Si");
            Assert.Contains("settings: android.settings.LOCATION_SOURCE_SETTINGS", PhoneLog);
            Phone.Tap("GPS DISABILITATO!");
            // Three pieces means the settings line appears twice: once from answering Si to the
            // alert and once from tapping the GPS DISABILITATO! label.
            Assert.Equal(3, PhoneLog.Split("settings: android.settings.LOCATION_SOURCE_SETTINGS").Length);
        }
    }
}
