/*
 * Starts the update server process with a JSON file that describes the latest release, then checks
 * how HomePage and SettingsPage react. A higher build shows a notice, and its download reaches the
 * installer; the same build offers a download anyway; with no server both pages stay usable.
 * StartUpdates writes the file under Root before starting the process, and Dispose stops that
 * process before the base cleanup.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>The version check and AGGIORNA APP against the update server stand-in (the app is build 1).</summary>
    public class UpdateTests : PhoneTest
    {
        /// <summary>
        /// Stays null in tests that never call StartUpdates, which the null-conditional call in
        /// Dispose allows for.
        /// </summary>
        ServerProcess updates;

        void StartUpdates(string version, int build)
        {
            Directory.CreateDirectory(Root);
            var data = Path.Combine(Root, "latest.json");
            // Version and build are shown on SettingsPage as version(build); in these tests build
            // 100 above the app's build 1 brings up the notice, and build 1 does not.
            File.WriteAllText(data, "{\"version\":\"" + version + "\",\"build\":" + build + ",\"date\":\"2024-03-15\",\"message\":\"\",\"os\":\"android\",\"mandatory\":false}");
            updates = ServerProcess.Updates(data);
            updates.Start();
        }

        /// <summary>
        /// Gives empty text until the phone has written its log, so the polling loop can read it
        /// before the file exists.
        /// </summary>
        string PhoneLog => File.Exists(Path.Combine(Phone.DataDir, "phone.log")) ? File.ReadAllText(Path.Combine(Phone.DataDir, "phone.log")) : "";

        [Fact]
        public void A_newer_build_is_offered_downloaded_and_handed_to_the_installer()
        {
            StartUpdates("1.1.0", 100);
            LogIn();
            Phone.WaitFor("AGGIORNAMENTO DISPONIBILE!");
            Assert.StartsWith("== SettingsPage", Phone.Tap("AGGIORNAMENTO DISPONIBILE!"));
            Phone.WaitFor("ver srv: 1.1.0(100)");

            Phone.Tap("AGGIORNA APP");
            Phone.WaitFor("Scaricare l'aggiornamento?");
            Phone.Tap("Si");
            Phone.WaitFor("Verrà scaricato l'aggiornamento e installato. Continuare?");
            Phone.Tap("OK");

            var apk = Path.Combine(Phone.DataDir, "files", "Download", "it.obteren.galvatia.apk");
            // Polls the log every 300 ms for up to 20 seconds until the installer is asked for the
            // downloaded file through the app's file provider URI, then compares the file's bytes
            // with the APK in the repository's Updates folder.
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!PhoneLog.Contains("install: content://it.obteren.galvatia.fileprovider/external_files/Download/it.obteren.galvatia.apk"))
            {
                Assert.True(DateTime.UtcNow < end, "no install asked:\n" + PhoneLog);
                Thread.Sleep(300);
            }
            Assert.Equal(File.ReadAllBytes(Path.Combine(ServerProcess.RepoRoot, "stubs", "Updates", "it.obteren.galvatia.apk")), File.ReadAllBytes(apk));
        }

        [Fact]
        public void The_same_build_offers_no_update_and_asks_to_download_anyway()
        {
            StartUpdates("1.0", 1);
            LogIn();
            Phone.Tap("(settings.png)");
            Phone.WaitFor("ver srv: 1.0(1)");
            Phone.Tap("AGGIORNA APP");
            Phone.WaitFor("App aggiornata, scaricare comunque?");
            Phone.Tap("No");

            // the check HomePage started at the login has long answered
            var home = Phone.Tap("(back.png)");
            // With the same build, HomePage shows no update notice.
            Assert.StartsWith("== HomePage", home);
            Assert.DoesNotContain("AGGIORNAMENTO DISPONIBILE!", home);
        }

        [Fact]
        public void With_the_update_server_down_HomePage_and_SettingsPage_stay_usable()
        {
            LogIn();
            Phone.Tap("(settings.png)");
            // With no server answering, the server version stays empty: the pattern accepts only
            // whitespace between "ver srv:" and the line end.
            Assert.Matches(@"ver srv:\s*\n", Phone.WaitFor("ver srv:"));
            Phone.Tap("AGGIORNA APP");
            Phone.WaitFor("Scaricare l'aggiornamento?");
            Phone.Tap("No");

            var home = Phone.Tap("(back.png)");
            Assert.StartsWith("== HomePage", home);
            Assert.DoesNotContain("AGGIORNAMENTO DISPONIBILE!", home);
            Assert.Contains("Scarica elenco consegne", home);
        }

        /// <summary>
        /// Stops the update server first, if one was started, then lets the base clean up.
        /// </summary>
        public override void Dispose()
        {
            updates?.Dispose();
            base.Dispose();
        }
    }
}
