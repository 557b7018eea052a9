/*
 * Drives the app through a scripted phone to check registration, PIN sign-in, automatic sign-in,
 * PIN recovery, signing out, switching account, organisation sign-in, language and country,
 * profile editing and the hidden test mode. Each test starts a phone from the shared AppFixture,
 * sends text commands with Do and waits for expected screen text with Until. It then checks both
 * the returned screen text and the static MFData, MFService and Settings state. Tests about what
 * survives a restart keep app.DataDir from the first phone and pass it to a later Start, so the
 * second run reads what the first one saved.
 */
using System;
using System.Globalization;
using SelriVio.Core;
using SelriVio.Core.Common;
using Xunit;
using static SelriVio.Tests.AppFixture;

namespace SelriVio.Tests
{
    /// <summary>
    /// The "App" collection makes these tests share one AppFixture and not run in parallel with the
    /// other classes in it, which matters because they all read and change the same static state.
    /// </summary>
    [Collection("App")]
    public class AccountTests
    {
        readonly AppFixture app;

        public AccountTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void A1_RegisterPrivateAccountKeepsThePin()
        {
            string dataDir;
            using (var phone = app.Start())
            {
                // Waiting for the Organisation label makes sure the registration page is built
                // before the number is typed into it.
                app.Until(phone, "label lbIsOrg \"Organisation\"");
                EnterNumber(phone, "9990000101");
                app.Until(phone, "entry tbName");
                phone.Do("type tbName Anna");
                phone.Do("type tbSurname Smirnova");
                phone.Do("type tbEmail anna@example");
                // An email without a domain keeps Accept dimmed, so the tap changes nothing; the
                // full address typed next enables it.
                Assert.Contains("button btnAccept [Accept] (dimmed)", phone.Do("tap btnAccept"));
                phone.Do("type tbEmail anna@example.com");
                phone.Do("tap btnAccept");
                phone.Do("type lbPassword 1111");
                // A repeated PIN that differs from the first keeps Accept dimmed; only matching
                // entries let the tap go through.
                Assert.Contains("button btnAccept [Accept] (dimmed)", phone.Do("type lbPasswordRepeat 1112"));
                phone.Do("type lbPasswordRepeat 1111");
                phone.Do("tap btnAccept");
                app.Until(phone, "== MapPage");
                Assert.Equal("1111", MFData.ActiveClient.Pass);
                Assert.True(MFData.ActiveClient.ServiceID > 2);
                phone.Do("quit");
                dataDir = app.DataDir;
            }
            // The second start reuses the saved data directory, so the app opens the PIN page
            // instead of registration, and the PIN chosen at registration must still be accepted
            // after the server restart.
            app.RestartServer();
            using (var phone = app.Start(dataDir))
            {
                app.Until(phone, "== AutorizationPage");
                // Each character of the PIN is tapped as its own keypad button, so "1111" taps
                // Btn1 four times.
                foreach (var key in "1111")
                    phone.Do("tap Btn" + key);
                app.Until(phone, "== MapPage");
            }
        }

        [Fact]
        public void A2_SignInLoadsTheUserAndCar_AndAWrongPinIsRefused()
        {
            using var phone = app.Start();
            app.Until(phone, "label lbIsOrg \"Organisation\"");
            EnterNumber(phone, "9990000001");
            app.Until(phone, "== AutorizationPage");
            foreach (var key in "1235")
                phone.Do("tap Btn" + key);
            // The wrong PIN gives an error alert, which is answered OK before the correct PIN is
            // tapped on the same page.
            app.Until(phone, "alert: Error | Incorrect PIN");
            phone.Do("answer OK");
            foreach (var key in "1234")
                phone.Do("tap Btn" + key);
            app.Until(phone, "== MapPage");
            Assert.Equal("Petrov", MFData.ActiveClient.LastName);
            Assert.Equal("ivan@example.com", MFData.ActiveClient.Email);
            Assert.Contains(MFData.ActiveClient.Cars, c => c.Number == "A001AA77" && c.ModelFullName == "Toyota Camry");
        }

        [Fact]
        public void A3_AutomaticSignInOnlyWithinFiveMinutes()
        {
            string dataDir;
            using (var phone = app.SignedIn())
            {
                // Back on the map followed by Yes closes the app, leaving the saved data for the
                // next start.
                phone.Do("back");
                phone.Do("answer Yes");
                dataDir = app.DataDir;
            }
            // A start right after closing signs in on its own and goes straight to the map.
            using (var phone = app.Start(dataDir))
                app.Until(phone, "== MapPage");

            // Moving the last activity six minutes back and saving it puts it past the five-minute
            // limit, so the next start must ask for the PIN.
            Settings.AppState.LastActivityDate = DateTime.Now.AddMinutes(-6);
            Settings.AppState.Save();
            using (var phone = app.Start(dataDir))
            {
                app.Until(phone, "== AutorizationPage");
                // Checking again after a second shows the app stays on the PIN page rather than
                // moving on to the map later.
                System.Threading.Thread.Sleep(1000);
                Assert.Contains("== AutorizationPage", phone.Screen());
            }
        }

        [Fact]
        public void A4_ForgotPinSendsItByEmail()
        {
            using var phone = app.Start();
            app.Until(phone, "label lbIsOrg \"Organisation\"");
            EnterNumber(phone, "9990000001");
            app.Until(phone, "== AutorizationPage");
            phone.Do("tap lbPasswordRecovery");
            app.Until(phone, "alert: Information | Your PIN has been sent by e-mail");
        }

        [Fact]
        public void A6_SignOutStartsRegistrationAgain()
        {
            string dataDir;
            using (var phone = app.SignedIn())
            {
                dataDir = app.DataDir;
                phone.Do("sleep");
            }
            using (var phone = app.Start(dataDir))
            {
                Settings.AppState.LastActivityDate = DateTime.MinValue;
                app.Until(phone, "== MapPage");
                phone.Do("tap imgMenu");
                phone.Do("tap btnQuit");
                // Quitting from the menu returns to registration, and the later start on the same
                // data shows registration too, so the sign-out is stored.
                app.Until(phone, "== NavigationPage: Registration");
            }
            using (var phone = app.Start(dataDir))
                app.Until(phone, "== NavigationPage: Registration");
        }

        [Fact]
        public void A5_SwitchAccountStartsRegistrationAgain()
        {
            string dataDir;
            using (var phone = app.Start())
            {
                app.Until(phone, "label lbIsOrg \"Organisation\"");
                EnterNumber(phone, "9990000001");
                app.Until(phone, "== AutorizationPage");
                // Tapping the phone number on the PIN page and then Change user drops the stored
                // account, and a restart on that data stays on registration.
                phone.Do("tap lbPhoneNumber");
                phone.Do("tap lbChangeUser");
                app.Until(phone, "== NavigationPage: Registration");
                dataDir = app.DataDir;
            }
            using (var phone = app.Start(dataDir))
                app.Until(phone, "== NavigationPage: Registration");
        }

        [Fact]
        public void A7_OrganisationSignsInWithCarNumber()
        {
            using var phone = app.Start();
            app.Until(phone, "label lbIsOrg \"Organisation\"");
            // The switch puts registration into organisation mode, where a car number is typed
            // instead of a phone number and is then shown in the phone number label.
            phone.Do("toggle typeSw");
            phone.Do("type lbCarNumber A777AA77");
            phone.Do("tap btnRegister");
            app.Until(phone, "label lbPhoneNumber \"A777AA77\"");
            // The PIN is sent while the server is stopped; the screen is captured first and the
            // server restarted before the assert, so the retry below runs against a live server
            // even if the assert fails.
            app.Server.Stop();
            foreach (var key in "4321")
                phone.Do("tap Btn" + key);
            var failed = phone.Screen();
            app.RestartServer();
            Assert.Contains("alert: Error | ", failed);
            phone.Do("answer OK");
            foreach (var key in "4321")
                phone.Do("tap Btn" + key);
            app.Until(phone, "== MapPage");
            // MFService.IsOrg and the organisation's car show that the sign-in went the
            // organisation way.
            Assert.True(MFService.IsOrg);
            Assert.Contains(MFData.ActiveClient.Cars, c => c.CarName == "Volvo FH");
        }

        [Fact]
        public void A8_LanguageAndCountryChangeTextsCultureAndMask()
        {
            using var phone = app.Start();
            app.Until(phone, "label lbIsOrg \"Organisation\"");
            // Picking the second country switches the phone mask, seen in the +373 prefix, and the
            // digits typed next are formatted by that mask.
            phone.Do("pick pkrCountry 1");
            app.Until(phone, "entry lbPhoneNumber \"+373 (\"");
            phone.Do("type lbPhoneNumber 69123456");
            phone.Do("pick pkrLanguage 1");
            // Until returns the screen text it waited for; after the language change the country
            // and formatted number stay, while app language, culture and captions switch to
            // Russian.
            var russian = app.Until(phone, "picker pkrLanguage \"Русский\"");
            Assert.Equal("ru", MFData.CurrentAppLang);
            Assert.Equal("ru", MFData.CurrentCulture.Name);
            Assert.Contains("label lbPhoneNumberCaption \"Номер телефона\"", russian);
            Assert.Contains("picker pkrCountry \"Moldova\"", russian);
            Assert.Contains("entry lbPhoneNumber \"+373 (69) 123-456\"", russian);
            phone.Do("pick pkrLanguage 0");
            app.Until(phone, "label lbPhoneNumberCaption \"Phone number\"");
        }

        [Fact]
        public void A9_ChangeUserData()
        {
            using var phone = app.SignedIn();
            phone.Do("tap imgMenu");
            phone.Do("tap imgAvatarMask");
            app.Until(phone, "entry tbName \"Ivan\"");
            // The screen after typing a name with a digit still shows the previous name, so that
            // input is not taken, while the letters-only name typed next is.
            Assert.Contains("entry tbName \"Ivan\"", phone.Do("type tbName Ivan2"));
            phone.Do("type tbName Vanya");
            phone.Do("tap btnAccept");
            app.Until(phone, "alert:  | Your data is saved");
            // Saving updates MFData.ActiveClient at once, without a restart.
            Assert.Equal("Vanya", MFData.ActiveClient.FirstName);
        }

        [Fact]
        public void A10_HiddenTestModeShowsRequests()
        {
            using var phone = app.Start();
            app.Until(phone, "label lblVersion");
            phone.Do("tap lblVersion");
            // A wrong password leaves TestMode off; the second attempt with the admin password
            // turns it on.
            phone.Do("type pwdTextBox wrong");
            phone.Do("tap btnOk");
            Assert.False(MFService.TestMode);
            phone.Do("tap lblVersion");
            phone.Do("type pwdTextBox ADMIN_PASSWORD_PLACEHOLDER");
            phone.Do("tap btnOk");
            app.Until(phone, "alert:  | Test mode is on");
            phone.Do("answer OK");
            EnterNumber(phone, "9990000001");
            // In test mode each request is shown as an alert with its full URL, here the CheckUser
            // call made when the number is entered.
            app.Until(phone, "alert: Request | " + app.Server.BaseUrl + "/api/apiClient.php?vCMD=CheckUser");
        }
    }
}
