/*
 * Drives a simulated phone through checkout, promo-code, online-payment, saved-card and fuel-price
 * screens, checking both the rendered screen text and the resulting client and order data. Each
 * test opens a signed-in phone session from the shared AppFixture, moves it to checkout or the
 * date window with fixture helpers, then sends "tap", "type", "answer" or "navigate" commands and
 * matches the screen dumps they return. Online payments are marked paid on the fixture's server
 * before the phone returns from the web view, which decides whether a failure alert or the
 * keep-card offer appears.
 */
using System.Linq;
using System.Text.RegularExpressions;
using SelriVio.Core;
using Xunit;

namespace SelriVio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture and never run in parallel, which matters
    /// because MFData is static and every test reads or changes it.
    /// </summary>
    [Collection("App")]
    public class PaymentTests
    {
        readonly AppFixture app;

        public PaymentTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void P1_CheckoutShowsCostsAndPlacesACashOrder()
        {
            // Disposing the session at the end of the using scope ends it before the next test
            // starts.
            using var phone = app.SignedIn();
            app.ToCheckout(phone);
            var checkout = phone.Screen();
            Assert.Contains("label lbPayByCard \"Pay by card now\"", checkout);
            Assert.Contains("image imgAcceptConditionCheck0 LightGrayCheck.png", checkout);
            Assert.Contains("label PersonalDiscountLb \"3% (1.57 RUB/l)\"", checkout);
            Assert.Contains("label TotalFinalCostLb \"1266.60 RUB\"", checkout);
            phone.Do("tap lbPayByCashLater");
            phone.Do("type editorComment Gate 2 & 3");
            Assert.Contains("alert: Payment | You will pay cash on delivery | [Yes] [Cancel]", phone.Do("tap btnPay"));
            Assert.Contains("== NavigationPage: Order placed", phone.Do("answer Yes"));
            Assert.Contains("== MapPage", phone.Do("tap btnBack"));
            // The order this test just placed is taken to be the last one in the client's list.
            var order = MFData.ActiveClient.Orders.Last();
            Assert.True(order.ServiceId > 0);
            Assert.Equal(1266.60m, order.Cost);
            // RefreshOrder is awaited through Result, so the comment and cash flag below are
            // checked only after it reports success.
            Assert.True(MFService.RefreshOrder(order).Result);
            Assert.Equal("Gate 2 & 3", order.Comment);
            Assert.Equal(1, order.IsCash);
        }

        [Fact]
        public void PaymentTypesFromTheServerEnableTheChoices()
        {
            using var phone = app.SignedIn();
            app.ToWindow(phone);
            // Removing entry 0 from the server payment types before confirming makes the first
            // payment choice lose its gray check and disables the card label.
            MFData.PaymentTypes.Remove(0);
            var checkout = phone.Do("tap btnConfirm");
            Assert.Contains("image imgAcceptConditionCheck1 LightGrayCheck.png", checkout);
            Assert.DoesNotContain("imgAcceptConditionCheck0 LightGrayCheck.png", checkout);
            Assert.StartsWith("can't: it is disabled", phone.Do("tap lbPayByCard"));
        }

        [Fact]
        public void P2_PromoCodeRecalculatesWithPersonalAndTimeDiscounts()
        {
            using var phone = app.SignedIn();
            app.ToWindow(phone);
            phone.Do("tap imgRightMonth");
            phone.Do("tap 15");
            // The ":00" format pads the hour to two digits, so hour 9 is typed as "09:00", and the
            // end time is one hour later.
            phone.Do($"type timePicker {app.DiscountHour:00}:00");
            phone.Do("tap lbEndDate");
            phone.Do($"type timePicker {app.DiscountHour + 1:00}:00");
            phone.Do("tap btnConfirm");
            // Waits until the discounted per-litre price is shown before any promo code is tried.
            app.Until(phone, "label FuelByLiterFinalCostLb \"48.21 RUB/l\"");
            phone.Do("type lbPromoCode XXXX");
            Assert.Contains("label promoValidationLb \"Error: Unknown promo code\"", phone.Do("tap ValidatePromoImg"));
            phone.Do("type lbPromoCode SHIP");
            // SHIP is rejected below its threshold and leaves the total at 1214.20, while FUEL
            // below lowers it to 1109.40.
            var low = phone.Do("tap ValidatePromoImg");
            Assert.Contains("label promoValidationLb \"The promo code works from 5000 RUB\"", low);
            Assert.Contains("label TotalFinalCostLb \"1214.20 RUB\"", low);
            phone.Do("type lbPromoCode FUEL");
            var fuel = phone.Do("tap ValidatePromoImg");
            Assert.Contains("label promoValidationLb \"Promo discount on fuel 10% (5.24 RUB/l)\"", fuel);
            Assert.Contains("label TotalFinalCostLb \"1109.40 RUB\"", fuel);
        }

        /// <summary>
        /// Taps Pay at checkout and returns the last path segment after the confirm path in the web
        /// view address; an empty string means no web view appeared.
        /// </summary>
        static string PayOnline(AppFixture app, Phone.Phone phone)
        {
            app.ToCheckout(phone);
            var page = phone.Do("tap btnPay");
            return Regex.Match(page, @"web view hybridWebView \S+/api/v3/confirm/(\S+)").Groups[1].Value;
        }

        [Fact]
        public void P3_OnlinePaymentNotPaidShowsTheAlert()
        {
            using var phone = app.SignedIn();
            Assert.NotEmpty(PayOnline(app, phone));
            // The server was never told this payment is paid, so coming back from the web view
            // must show the failure alert.
            var back = phone.Do("navigate hybridWebView https://payment-return.example/done");
            Assert.Matches(@"alert: Payment \| The payment of order \d+ failed", back);
            Assert.Contains("label lbPayByCard", phone.Do("answer OK"));
        }

        [Fact]
        public void P3_P5_P6_PaidOnlinePaymentKeepsTheCard()
        {
            using var phone = app.SignedIn();
            var payment = PayOnline(app, phone);
            // Marking the payment paid before returning from the web view is what makes the
            // keep-card offer appear.
            app.Server.MarkPaid(payment);
            var offer = phone.Do("navigate hybridWebView https://payment-return.example/done");
            Assert.Contains("button btnAccept [Keep the card]", offer);
            phone.Do("tap btnConditions");
            // The phone log records documents opened outside the app, so the conditions tap is
            // checked there.
            Assert.Contains("[open] http://offer-docs.example/dogovoroferta.pdf", phone.Log);
            phone.Do("tap btnAccept");
            phone.Do("answer Keep the card");
            app.Until(phone, "alert:  | The card is kept");
            Assert.Contains("== NavigationPage: Order placed", phone.Do("answer OK"));
            // The saved card's method id must equal the id taken from the web view address.
            Assert.Equal(payment, MFData.ActiveClient.PaymentCards.Single().YKPaymentMethodId);

            phone.Do("tap imgHamburger");
            Assert.Contains("0) MasterCard *4477 | 12/2030 | Last payment: ", phone.Do("select listView 2"));
        }

        [Fact]
        public void P4_PaySavedCard()
        {
            using var phone = app.SignedIn();
            // A card is added straight to client data so that Pay lists saved cards instead of
            // opening the web view.
            MFData.ActiveClient.PaymentCards.Add(new PaymentCard { YKPaymentMethodId = "saved-1", CardFirst6 = "555555", CardLast4 = "1111", CardType = "Visa", CardMonth = "01", CardYear = "2031" });
            // The card's method id is marked paid up front, so choosing it completes the order
            // without a web view.
            app.Server.MarkPaid("saved-1");
            app.ToCheckout(phone);
            var cards = phone.Do("tap btnPay");
            Assert.Contains("0) Visa *1111 | 01/2031", cards);
            Assert.Contains("button btnNewCard [New card]", cards);
            phone.Do("select lvCards 0");
            app.Until(phone, "== NavigationPage: Order placed");
            Assert.True(MFData.ActiveClient.Orders.Last().YKPaid);
        }

        [Fact]
        public void P7_FuelPricesForTheCurrentPoint()
        {
            using var phone = app.SignedIn();
            phone.Do("tap imgMenu");
            phone.Do("select listView 3");
            // Until returns the screen on which the awaited text appeared, so the other price is
            // checked on that same screen.
            var prices = app.Until(phone, "label \"55.10 RUB\"");
            Assert.Contains("label \"AI-92\"\n  label \"48.90 RUB\"", prices);
        }
    }
}
