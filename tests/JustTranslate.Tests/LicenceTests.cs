/*
 * Drives the registration dialog, the stored licence flag, the trial timer and the nag screen
 * through AppFixture commands (menu, click, focus, type, show), then checks the text lines the app
 * prints. The server side refuses every activation, so each path ends unlicensed. Tests that
 * change persisted state put it back in a finally block, so later tests in the shared "app"
 * collection start from the same trial state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GUI.Dialogs;
using GUI.Registration;
using JustTranslate.ViewModels;
using Stubs.MacOS;
using Xunit;

namespace JustTranslate.Tests
{
    /// <summary>Registration, trial and purchase: the licence server's stand-in refuses every request.</summary>
    [Collection("app")]
    public class LicenceTests
    {
        public LicenceTests(AppFixture app) { }

        /// <summary>
        /// Picks the one printed line marked #Error. Single throws, and so fails the test, when
        /// there is no such line or more than one.
        /// </summary>
        static string Error(System.Collections.Generic.List<string> shown) => shown.Single(l => l.Contains("#Error"));

        [Fact]
        public void RegistrationDialogChecksItsFieldsAndTheServerRefusesActivation()
        {
            AppFixture.Run("menu menu_help_register");
            AppFixture.WaitFor("page RegistrationDialog");
            // Only an email is entered, so moving focus on reports the missing name first.
            Assert.Contains("You must enter a valid name.", Error(AppFixture.Run("focus Email", "type ann@example.com", "focus SerialNumber", "show")));
            // Closing and reopening the dialog gives fresh, empty fields.
            AppFixture.Run("click Close", "menu menu_help_register");
            AppFixture.WaitFor("page RegistrationDialog");
            // With a name but no email, the email error shows. Once the email is typed, the serial
            // number is the remaining fault.
            Assert.Contains("Email address is not valid.", Error(AppFixture.Run("focus Name", "type Ann", "show")));
            Assert.Contains("Serial number is not valid.", Error(AppFixture.Run("focus Email", "type ann@example.com", "focus SerialNumber", "show")));
            // A serial number of the right form (its last two characters the CRC-8 of the rest) passes the
            // dialog's checks; only the licence server could activate it.
            var serial = "ABCDE-FGHIJ-" + Crc8.Checksum("ABCDEFGHIJ").ToString("X2");
            // Focus is still on SerialNumber from the previous run, so the serial is typed there.
            // Moving focus to Name runs the checks.
            Assert.DoesNotContain(AppFixture.Run("type " + serial, "focus Name", "show"), l => l.Contains("#Error") && l.Contains("valid"));
            // The refused activation leaves the dialog open. Reloading the model from storage
            // afterwards shows that nothing was activated.
            var shown = AppFixture.Run("click Activate", "show");
            Assert.Contains("Could not activate your license.", Error(shown));
            Assert.Contains(shown, l => l.Contains("page RegistrationDialog"));
            Assert.False(MainLoop.Run(() => RegistationController.Current.LoadModelAsync(true)).IsActivated);
            Assert.Contains("[open-uri] https://www.example.com/justtranslate/order", AppFixture.Run("click Buy Online"));
            AppFixture.Run("click Close");
        }

        [Fact]
        public async Task StoredActivationFlagIsNoLicence()
        {
            var model = await RegistationController.Current.LoadModelAsync(true);
            // Writes IsActivated straight into the saved model to show that validation does not
            // rely on it: ValidateLicenseAsync still fails and the app stays a trial.
            model.IsActivated = true;
            await RegistationController.Current.SaveModelAsync(model);
            // The finally block clears the flag even when an assertion throws, because the stored
            // model is shared with the other tests.
            try
            {
                Assert.Equal(RegistrationResult.Failed, await RegistationController.Current.ValidateLicenseAsync(true));
                Assert.True(RegistationController.Current.IsTrialVersion);
                Assert.Equal(RegistrationResult.Failed, await RegistationController.Current.Status);
            }
            finally
            {
                model.IsActivated = false;
                await RegistationController.Current.SaveModelAsync(model);
            }
        }

        [Fact]
        public void TrialThatRunsOutInUseIsStoredAsExpired()
        {
            // The current consumed time is read on the main loop so it can be put back afterwards.
            var banked = MainLoop.Invoke(() => SessionTimer.Current.TimeConsumed);
            // Setting the session timer to the maximum makes the trial run out while in use. The
            // wait allows 70 seconds so that one minute tick, plus a margin, can copy the value
            // into Preferences.
            MainLoop.Run(() => SessionTimer.Current.TimeConsumed = Preferences.Current.MaxSessionTime);
            try
            {
                // The timer ticks once a minute.
                Assert.True(MainLoop.RunUntil(() => Preferences.Current.TimeConsumed == Preferences.Current.MaxSessionTime, TimeSpan.FromSeconds(70)));
            }
            finally
            {
                // Both values are reset, because the tick has already copied the maximum into
                // Preferences.
                MainLoop.Run(() => SessionTimer.Current.TimeConsumed = banked);
                MainLoop.Run(() => Preferences.Current.TimeConsumed = banked);
            }
        }

        [Fact]
        public void NagScreenCountsDownAndExpiresWithNoTimeLeft()
        {
            // A 30-minute maximum minus 12 minutes consumed leaves 18, the figure the dialog
            // reports after its wait message.
            var left = MainLoop.Invoke(() => new NagscreenDialog { Sessions = 1, MaxSessionTime = TimeSpan.FromMinutes(30), TimeConsumed = TimeSpan.FromMinutes(12) });
            MainLoop.Invoke(() => left.OpenAsync());
            // Continue is disabled during the "Please wait" countdown and enabled once the
            // remaining-time message shows.
            Assert.Contains(AppFixture.WaitFor("Please wait ... "), l => l.Contains("\"Continue\" #PrimaryButton (disabled)"));
            AppFixture.WaitFor("You have 18 minutes left of your 30 minutes trial.");
            Assert.Contains(AppFixture.Run("show"), l => l.Contains("\"Continue\" #PrimaryButton (enabled)"));
            MainLoop.Run(() => left.CloseAsync(ContentDialogResult.Primary));

            // Consumed time equal to the maximum leaves nothing. The dialog shows the expired
            // message with Continue disabled, and closing it returns ContentDialogResult.None.
            var expired = MainLoop.Invoke(() => new NagscreenDialog { Sessions = 5, MaxSessionTime = TimeSpan.FromMinutes(30), TimeConsumed = TimeSpan.FromMinutes(30) });
            var result = MainLoop.Invoke(() => expired.OpenAsync());
            var shown = AppFixture.WaitFor("Your trial period has expired.");
            Assert.Contains(shown, l => l.Contains("\"Continue\" #PrimaryButton (disabled)"));
            AppFixture.Run("click Close");
            Assert.Equal(ContentDialogResult.None, result.Result);
        }
    }
}
