/*
 * Checks rules that run without the UI: the lookup order for texts, refusing argument lists that
 * don't fit a request template, and formatting and checking phone numbers against a country mask.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelriVio.Core;
using SelriVio.Core.BusinessLayer.ObjectModel;
using SelriVio.Core.Helper;
using Xunit;

namespace SelriVio.Tests
{
    /// <summary>
    /// Rules of the Core part that need no platform: texts, request templates, phone masks.
    /// </summary>
    [Collection("App")]
    public class CoreRulesTests
    {
        [Fact]
        public void TranslateTakesLoadedTextThenDefaultThenKey()
        {
            // MFData.Translations is static and shared, so it is saved and put back in finally to
            // leave the loaded texts for other tests.
            var saved = MFData.Translations;
            MFData.Translations = new Translations { Items = new Dictionary<string, string> { { "dialog-ok", "Fine" } } };
            try
            {
                Assert.Equal("Fine", "dialog-ok".Translate());
                // A key missing from the replaced dictionary falls back to a built-in default, and
                // an unknown key comes back unchanged.
                Assert.Equal("Да", "dialog-yes".Translate());
                Assert.Equal("no-such-key", "no-such-key".Translate());
            }
            finally
            {
                MFData.Translations = saved;
            }
        }

        [Fact]
        public async Task ExecuteCommandRefusesArgumentsThatDoNotFitTheTemplate()
        {
            // CheckUser with two arguments doesn't fit its template, so no request is built and
            // the response carries the create-request error.
            var resp = await MFService.ExecuteCommand(BoosterApiCommand.CheckUser, new string[] { "1", "2" });

            Assert.Equal("system-createrequest-error".Translate(), resp.ErrorMessage);
            Assert.Null(resp.request);
            Assert.False(resp.Result);
        }

        [Fact]
        public void PhoneNumberIsFormattedAndValidatedByTheCountryMask()
        {
            const string mask = "+7 (xxx) xxx-xx-xx";

            // Digits fill the x places of the mask in order; with only "799" the output stops
            // after the last filled place as "+7 (99". A wrong country code or a short number
            // fails the mask with null, and ValidPhoneNumber gives 0 for it.
            Assert.Equal("+7 (999) 123-45-67", PhoneHelper.FormattedPhoneNumber("79991234567", mask));
            Assert.Equal("+7 (99", PhoneHelper.FormattedPhoneNumber("799", mask));
            Assert.Equal(mask, PhoneHelper.ValidPhoneMask("+7 (999) 123-45-67", mask));
            Assert.Null(PhoneHelper.ValidPhoneMask("+8 (999) 123-45-67", mask));
            Assert.Null(PhoneHelper.ValidPhoneMask("+7 (999) 123", mask));
            Assert.Equal(79991234567, PhoneHelper.ValidPhoneNumber("+7 (999) 123-45-67", mask));
            Assert.Equal(0, PhoneHelper.ValidPhoneNumber("+7 (999) 123", mask));
        }
    }
}
