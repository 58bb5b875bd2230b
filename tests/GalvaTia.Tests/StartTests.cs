/*
 * Checks the first launch: the phone opens on LoginPage with its fields and the ONLINE state,
 * typed text appears on screen, and the settings icon reaches SettingsPage with the device and app
 * version. Back returns to login, Quit ends with exit code 0, and a new start opens LoginPage
 * again.
 */
using Xunit;

namespace GalvaTia.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void The_phone_starts_on_LoginPage_and_reaches_the_settings()
        {
            var screen = Phone.Start();
            Assert.StartsWith("== LoginPage", screen);
            Assert.Contains("<user>", screen);
            Assert.Contains("<password>", screen);
            Assert.Contains("LOGIN", screen);
            Assert.Contains("ONLINE", screen);

            Phone.Type("<user>", "mrossi");
            Assert.Contains("<user> mrossi", Phone.Screen);

            screen = Phone.Tap("(settings.png)");
            Assert.StartsWith("== SettingsPage", screen);
            Assert.Contains("TC21", screen);
            Assert.Contains("Zebra Technologies", screen);
            Assert.Contains("1.0 (1)", screen);

            Assert.StartsWith("== LoginPage", Phone.Send("back"));
            Phone.Quit();
            Assert.Equal(0, Phone.ExitCode);

            Assert.StartsWith("== LoginPage", Phone.Start());
        }
    }
}
