using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.StandIn;
using BradeLin.UI;
using Xunit;

namespace BradeLin.Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running beside others; they all drive the
    /// same app and the same signed-in driver.
    /// </summary>
    [CollectionDefinition("Jobs 6 account", DisableParallelization = true)]
    public class AccountJobsCollection
    {
    }

    /// <summary>Registration, password change, payments, calls and the update, on the app joined to the stand-ins.</summary>
    [Collection("Jobs 6 account")]
    public class AccountJobTests
    {
        private static string Login => (string)Phone.Driver()["Login"];
        private static string Password => (string)Phone.Driver()["Password"];

        /// <summary>
        /// Wrapping the text in quotes makes the pattern match only an item printed with exactly
        /// that text.
        /// </summary>
        private static void TapButton(int id) => Phone.Tap("\"" + Phone.Text(id) + "\"");

        /// <summary>
        /// The word button before the quoted text narrows the match to items printed as buttons,
        /// not to a label with the same words.
        /// </summary>
        private static void TapDialog(int id) => Phone.Tap("button \"" + Phone.Text(id) + "\"");

        /// <summary>Commands → Settings, turned to the page with the title.</summary>
        private static void Settings(int title)
        {
            Phone.Command(Resource.String.settings);
            // The pager is turned only once ActivitySettings is on top; on a timeout the message
            // carries the screen's description.
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivitySettings), "no settings: " + Phone.Describe().Text);
            Phone.Pager(Phone.Text(title));
        }

        private static void SignOut()
        {
            // Signing out takes three steps: open the end command, tap the text view that carries
            // the same string, then confirm with Yes.
            Phone.Command(Resource.String.end);
            Phone.Tap("UITextView \"" + Phone.Text(Resource.String.end) + "\"");
            TapDialog(Resource.String.generic_yes);
            // The screens close one by one down to the splash, which opens sign-in again.
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityMain), "no splash: " + Phone.Describe().Text);
            // Sign-in must be on top with no popup left, so the next tap reaches the sign-in
            // screen.
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityLogin && AndroidHost.Popups.Count == 0), "no sign-in: " + Phone.Describe().Text);
        }

        /// <summary>
        /// refusal is a string resource id. With 0 the sign-in must reach the desktop showing a
        /// UILabelValue. Otherwise that message is awaited and closed with OK, which leaves sign-in
        /// open.
        /// </summary>
        private static void SignInTo(string login, string password, int refusal = 0)
        {
            Phone.SignIn(login, password);
            if (refusal != 0)
            {
                Phone.WaitForText(Phone.Text(refusal));
                TapDialog(Resource.String.generic_ok);
            }
            else
                Assert.True(Phone.WaitFor(() => AndroidHost.Top is ActivityDesktop && Phone.Describe().Text.Contains("UILabelValue")), "no desktop: " + Phone.Describe().Text);
        }

        [Fact]
        public void NewDriverRegistersAndSignsInOnceActivated()
        {
            Phone.Desktop();
            SignOut();
            TapButton(Resource.String.ActivityLoginBtnRegister);
            Assert.True(Phone.WaitFor(() => AndroidHost.Top is Registration.ActivityRegistration), "no registration: " + Phone.Describe().Text);
            using (var printed = new Printout())
            {
                // All empty: the app's own check, nothing sent.
                TapButton(Resource.String.ButtonRegistration);
                printed.WaitFor(Phone.Text(Resource.String.acrwview_Login_error_status));
            }
            // The second argument picks a later box of the same type: the repeated password, then
            // the first and last name.
            Phone.Type<UINameEditBox>("newdrv18");
            Phone.Type<UIPasswordEditBox>("Road2024");
            Phone.Type<UIPasswordEditBox>("Road2024", 1);
            Phone.Type<UINameEditBox>("Taras", 1);
            Phone.Type<UINameEditBox>("Bondar", 2);
            Phone.Type<UIMaskedPhoneEditBox>("671234567");
            TapButton(Resource.String.ButtonRegistration);
            // The second registration page is known by its pager header; the car's plate and year
            // are typed on it.
            Phone.WaitForText("UIViewPagerPageHeader \"" + Phone.Text(Resource.String.acrv_page_title) + "\"");
            Phone.Type<UINameEditBox>("AA1818KK");
            Phone.Type<UINumberEditBox>("2017");
            TapButton(Resource.String.ButtonRegistration);
            // A tap while the page still turns is not taken: the button is tapped again then.
            if (!Phone.WaitFor(() => Phone.Describe().Text.Contains("button \"" + Phone.Text(Resource.String.generic_yes) + "\""), 5000))
                TapButton(Resource.String.ButtonRegistration);
            TapDialog(Resource.String.generic_yes);

            // The stand-in's answer (waiting for the moderator), named; then the driver waits for activation.
            Phone.WaitForText(Phone.Text(Resource.String.MsgRegistrationResultOk), 30000);
            TapDialog(Resource.String.generic_ok);
            // Back leaves registration. The account exists but is blocked until the dispatcher
            // activates it, so the first sign-in must be refused.
            AndroidHost.Back();
            SignInTo("newdrv18", "Road2024", Resource.String.MsgAuthenticationResultDriverExistsButBlocked);
            Phone.Dispatcher("activate newdrv18");
            SignInTo("newdrv18", "Road2024");
            SignOut();
            Phone.Desktop();
        }

        /// <summary>
        /// The three password boxes take the old password, the new one and its repeat. answer is
        /// the resource id of the message the Printout must show.
        /// </summary>
        private static void ChangePassword(string old, string changed, int answer)
        {
            Phone.Desktop();
            Settings(Resource.String.LabelSystem);
            TapButton(Resource.String.StrModifyPassword);
            Phone.Type<UIPasswordEditBox>(old);
            Phone.Type<UIPasswordEditBox>(changed, 1);
            Phone.Type<UIPasswordEditBox>(changed, 2);
            using (var printed = new Printout())
            {
                TapButton(Resource.String.ApplyNewCredentials);
                printed.WaitFor(Phone.Text(answer));
            }
        }

        [Fact]
        public void PasswordChangeRefusesAWrongOldOneAndTakesTheNewOne()
        {
            const string changed = "Kyiv2025";
            // A refused change leaves the app's credentials as they were; an accepted one takes the new password.
            ChangePassword(Password + "-wrong", changed, Resource.String.driverPasswordChangeNoDriver);
            Assert.Equal(Password, Global.I.Password);
            ChangePassword(Password, changed, Resource.String.driverPasswordChangeSuccess);
            Assert.Equal(changed, Global.I.Password);
            try
            {
                SignOut();
                // The old password must now be refused as not authorised before the new one is
                // tried.
                SignInTo(Login, Password, Resource.String.MsgAuthenticationResultDriverNotAuth);
                SignInTo(Login, changed);
            }
            finally
            {
                // driver1's password as it was, for the other tests.
                if (AndroidHost.Top is ActivityLogin && AndroidHost.Popups.Count == 0)
                    SignInTo(Login, changed);
                ChangePassword(changed, Password, Resource.String.driverPasswordChangeSuccess);
                Phone.Desktop();
            }
        }

        [Fact]
        public void TopUpAndAccountRegistrationShowTheStandInsRefusal()
        {
            Phone.Desktop();
            // The status item opens the top-up, where Submit with no amount must give the app's
            // own error.
            Phone.Tap("DesktopStatusListItem");
            using (var printed = new Printout())
            {
                TapButton(Resource.String.Submit);
                printed.WaitFor(Phone.Text(Resource.String.InputReplenishmentAmountError));
            }
            // The typed amount is asked about and sent exact, in hundredths.
            Phone.Type<UIFloatNumberEditBox>("4.99");
            TapButton(Resource.String.Submit);
            Phone.WaitForText(string.Format(Phone.Text(Resource.String.PaymentsBalanceReplenishmentConfirmation), "4.99", Common.ServiceSettings.I.CurrencyCode));
            var console = Console.Out;
            var log = new StringWriter();
            // TextWriter.Synchronized lets writes from other threads reach the log one at a time.
            // The finally block puts the console back even when the wait fails.
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                TapDialog(Resource.String.generic_yes);
                Phone.WaitForText(Phone.Text(Resource.String.paymentsReplenishmentError));
            }
            finally
            {
                Console.SetOut(console);
            }
            // The amount is read from the JSON the app printed while the console was redirected.
            Assert.Contains("\"Amount\":499", log.ToString());
            TapDialog(Resource.String.generic_ok);

            // driver1 holds a card account: registering another is refused as already registered.
            Settings(Resource.String.LabelSystem);
            TapButton(Resource.String.StrBankCard);
            TapDialog(Resource.String.generic_yes);
            TapButton(Resource.String.Continue);
            Phone.WaitForText(Phone.Text(Resource.String.paymentsRegistrationAlready));
            TapDialog(Resource.String.generic_ok);
            Phone.Desktop();
        }

        [Fact]
        public void CallingTheDispatcherHandsTheNumberToTheDialer()
        {
            Phone.Desktop();
            // The first configured dispatch phone is tapped by its own text in the contacting
            // list.
            var phone = Common.ServiceSettings.I.DispatchPhones.First();
            Phone.Command(Resource.String.contacting);
            Phone.Tap(phone);
            // The lock on OutsideIntents is held while it is scanned for an ACTION_CALL whose data
            // is tel: followed by that number.
            Assert.True(Phone.WaitFor(() => { lock (AndroidHost.OutsideIntents) return AndroidHost.OutsideIntents.Any(i => i.Action == Intent.ActionCall && i.Data?.ToString() == "tel:" + phone); }), "no call");
            Phone.Desktop();
        }

        [Fact]
        public void UpdateIsOfferedFetchedCheckedAndHandedToTheInstaller()
        {
            // The shipped ClientInfo.json text is kept so the finally block can write it back.
            var info = Path.Combine(AppHost.ServersData, "ClientInfo.json");
            var shipped = File.ReadAllText(info);
            // Appending .1 makes a higher version, for example 2.4.0 becomes 2.4.0.1.
            var newer = NorviVik.Platform.AppVersion + ".1";
            // An entry of several 4 KB reads: its CRC must run on over all of them.
            var big = Path.Combine(AppHost.ServersData, "bradelin", "classes.dex");
            // A fixed seed gives the same 10000 bytes on every run. At 4096 bytes a read this
            // takes three reads: 4096, 4096 and 1808.
            var bytes = new byte[10000];
            new Random(18).NextBytes(bytes);
            try
            {
                // The package name matches the bradelin folder that holds the written classes.dex.
                File.WriteAllText(info, "{\"versionName\":\"" + newer + "\",\"package\":\"bradelin\"}");
                File.WriteAllBytes(big, bytes);
                Phone.Desktop();
                SignOut();
                // Signing in again makes the app compare versions and offer the update. Each offer
                // is then declined with No until no popup is left.
                SignInTo(Login, Password);
                Phone.WaitForText(string.Format(Phone.Text(Resource.String.ActivityLoginOfferClientUpdate), NorviVik.Platform.AppVersion, newer));
                while (AndroidHost.Popups.Count > 0)
                    TapDialog(Resource.String.generic_no);

                Settings(Resource.String.stringAbout);
                using (var printed = new Printout())
                {
                    TapButton(Resource.String.stringDownloadUpdate);
                    // After the install session line, the Printout must not hold the update error
                    // text.
                    printed.WaitFor("[install] session");
                    Assert.DoesNotContain(Phone.Text(Resource.String.ErrorClientUpdate), printed.ToString());
                }
            }
            finally
            {
                File.WriteAllText(info, shipped);
                File.Delete(big);
            }
            // The test returns to the desktop only if nothing in the try block failed.
            Phone.Desktop();
        }
    }
}
