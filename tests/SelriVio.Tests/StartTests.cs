/*
 * Checks startup in two runs: a fresh install shows the registration screen, and a second start
 * from the same data folder goes to the authorization page once a client has been added and saved.
 */
using SelriVio.Core;
using Xunit;

namespace SelriVio.Tests
{
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void S1_NewInstallRegistersAndStoredClientSignsIn()
        {
            string dataDir;
            using (var phone = app.Start())
            {
                var screen = app.Until(phone, "label lbPhoneNumberCaption \"Phone number\"");
                Assert.Contains("== NavigationPage: Registration", screen);
                Assert.Contains("picker pkrLanguage \"English\" items: 0) English, 1) Русский", screen);
                Assert.Contains("picker pkrCountry \"Russia\"", screen);
                Assert.Contains("entry lbPhoneNumber \"+7 (\"", screen);
                Assert.Contains("label lbPhoneNumberCaption \"Phone number\"", screen);

                // Saving is waited on before the session closes, so the restart below finds the
                // stored client.
                MFData.AddClient(79990000001, 1);
                MFData.SaveAppData().Wait();
                // The data folder is kept so that the second start reuses it rather than starting
                // fresh.
                dataDir = app.DataDir;
            }

            using (var phone = app.Start(dataDir))
                app.Until(phone, "== AutorizationPage");
        }
    }
}
