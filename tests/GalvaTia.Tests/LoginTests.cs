using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>
    /// Log in, stay logged in, log out and log in again when the token has expired, on the phone
    /// against the AS400 stand-in.
    /// </summary>
    public class LoginTests : PhoneTest
    {
        [Fact]
        public void A_right_pair_opens_HomePage_and_a_wrong_or_empty_password_or_no_network_is_refused()
        {
            Phone.Start();
            Phone.Type("<user>", "mrossi");
            Phone.Type("<password>", "sbagliata");
            Phone.Tap("LOGIN");
            Phone.WaitFor("Utente o password errati");
            Assert.StartsWith("== LoginPage", Phone.Screen);
            Phone.Tap("Ok");

            // A type command with no value leaves the password field empty, and that empty
            // password has to be refused as well.
            Phone.Send("type " + Phone.N("<password>"));
            Phone.Tap("LOGIN");
            Phone.WaitFor("Utente o password errati");
            Phone.Tap("Ok");

            // The right password is refused while the network is off. Once it is back on, tapping
            // LOGIN again with the fields unchanged succeeds.
            Phone.Send("net off");
            Phone.Type("<password>", "Consegne24");
            Phone.Tap("LOGIN");
            Phone.WaitFor("La connessione internet non sta funzionando correttamente");
            Phone.Tap("Ok");

            Phone.Send("net on");
            Phone.Tap("LOGIN");
            Assert.Contains("Mario Rossi", Phone.WaitFor("== HomePage"));
        }

        [Fact]
        public void A_logged_in_user_stays_logged_in_across_a_restart_until_logging_out()
        {
            LogIn();

            Assert.Contains("Mario Rossi", Phone.Restart());
            Assert.StartsWith("== HomePage", Phone.Screen);

            Phone.Tap("(logout.png)");
            Phone.Tap("Si");
            Phone.WaitFor("== LoginPage");

            // After logging out, a restart opens the login page again.
            Assert.StartsWith("== LoginPage", Phone.Restart());
        }

        [Fact]
        public void An_expired_token_asks_to_log_in_again_and_keeps_the_user_on_HomePage()
        {
            LogIn();
            // From here on the server does not accept the token the phone holds, as the popup that
            // follows shows.
            As400.Restart();

            Phone.Tap("(settings.png)");
            Phone.Send("back");
            Phone.WaitFor("Token scaduto!");
            // The popup already has the user name filled in, so only the password has to be typed.
            Assert.Contains("<user> mrossi", Phone.Screen);
            Phone.Type("<password>", "Consegne24");
            Phone.Tap("LOGIN");

            Phone.WaitFor("== HomePage");
            // A fresh screen is requested so that no popup is left over HomePage after logging in
            // again.
            Assert.DoesNotContain("popup", Phone.Send("screen"));
            Assert.Contains("Mario Rossi", Phone.Screen);
        }

        [Fact]
        public void Closing_the_expired_token_popup_logs_out()
        {
            LogIn();
            As400.Restart();

            Phone.Tap("(settings.png)");
            Phone.Send("back");
            Phone.WaitFor("Token scaduto!");
            Phone.Tap("(cancel.png)");

            Phone.WaitFor("== LoginPage");
        }
    }
}
