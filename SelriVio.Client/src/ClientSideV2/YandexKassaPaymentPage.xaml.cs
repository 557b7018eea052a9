/*
 * Shows an order's payment confirmation page in a web view and settles the order's outcome from
 * payment status checks. Two paths lead to a result. The navigating handler checks the payment
 * once when the web view reaches the return address and routes by status. A background loop,
 * started when the card-processing page appears, polls once a second until the status is no longer
 * "pending". Both paths read the order's status fields after CheckPayment and OrderSetYKPayment,
 * and the done flag lets only one of PaymentSuccess or PaymentFailure take effect.
 */
using SelriVio.Client.ExtendedControls;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Client.YandexKassa;
using SelriVio.Core;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YandexKassaPaymentPage : TrackedPage, IWebViewParentPage
    {
        #region Views
        #endregion
        #region Properties
        /// <summary>
        /// Supplies the confirmation URL and is read after every check; if null, the web view gets
        /// no URL.
        /// </summary>
        private Order _order;
        /// <summary>
        /// Set on the first visit to the return address; it blocks a second return handling and
        /// ends the polling loop.
        /// </summary>
        private bool _returning;
        /// <summary>
        /// True while the polling loop runs; either the loop or OnDisappearing clears it.
        /// </summary>
        private bool _paymentChecking;
        /// <summary>
        /// Set by whichever of PaymentSuccess or PaymentFailure runs first, so the other does
        /// nothing when both paths finish.
        /// </summary>
        private bool done;

        #endregion
        #region Overrides
        public override string Tag => "Страница оплаты Яндекс.Касса";
        #endregion
        #region Pages
        public YandexKassaPaymentPage(Order order)
        {
            InitializeComponent();
            Title = "payment-title".Translate();
            _order = order;
            SetContent();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Handlers, the parent page and the spinner are set up even without an order; the spinner
        /// stays until a navigation completes.
        /// </summary>
        void SetContent()
        {
            if (_order != null)
            {
                hybridWebView.Uri = _order.YKConfirmationUrl;
                hybridWebView.Func = HybridWebViewFunc.Payment;
            }
            hybridWebView.Navigating += HybridWebView_Navigating;
            hybridWebView.Navigated += HybridWebView_Navigated;
            hybridWebView.ParentPage = this;
            Indicator.IsVisible = true;
            Indicator.IsRunning = true;
            Indicator.HeightRequest = Indicator.WidthRequest = 120;
            Indicator.Color = Color.Orange;
        }

        /// <summary>
        /// After polling stops, one more status check is recorded for the order, and the base call
        /// waits until the awaited work finishes.
        /// </summary>
        protected override async void OnDisappearing()
        {
            // Leaving the page also ends the background polling.
            _paymentChecking = false;
            var check = await YandexKassaHandler.CheckPayment(_order);
            App.ClearTestLog();
            await MFService.OrderSetYKPayment(_order, check.Error);
            await App.ShowTestLog(Application.Current.MainPage);
            base.OnDisappearing();
        }

        private async void HybridWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            MFService.Authorized = false;
            Indicator.IsVisible = true;
            Indicator.IsRunning = true;
            // Only the first visit to the return address is handled; the web view is hidden so the
            // return page is not shown.
            if (e.Url.Contains("payment-return.example") && !_returning)
            {
                _returning = true;
                hybridWebView.IsVisible = false;
                await Task.Delay(500);
                var check = await YandexKassaHandler.CheckPayment(_order);
                App.ClearTestLog();
                await MFService.OrderSetYKPayment(_order, check.Error);
                await App.ShowTestLog(Application.Current.MainPage);
                // A false Result means the check itself failed: the user sees the order's
                // ServiceId, and the app starts again at the map page, which is detached from its
                // old parent first so it can be placed under the new MainPage.
                if (!check.Result)
                {
                    await Application.Current.MainPage.DisplayAlert("payment-confirmtitle".Translate(), string.Format("payment-updateerror".Translate(), _order.ServiceId), "dialog-ok".Translate());
                    App.Instance.mapPage.Parent = null;
                    ClientSideV2.Views.OrderDetailInfo.Instance?.CloseView();
                    Application.Current.MainPage = new MainPage(App.Instance.mapPage);
                    return;
                }
                else
                {
                    // Paid takes priority over status; "canceled" fails and "pending" pops back.
                    // Any other status leaves this page open with the web view hidden.
                    if (_order.YKPaid)
                    {
                        PaymentSuccess();
                    }
                    else if (_order.YKStatus == "canceled")
                    {
                        PaymentFailure();
                    }
                    else if (_order.YKStatus == "pending")
                    {
                        App.NavPage.Pop();
                    }
                    return;
                }
            }
            else if (!_returning && e.Url.Contains("paymentcard.yamoney.ru/processing"))
            {
                // Card processing can be reached more than once; StartPaymentChecking ignores
                // repeat calls while polling runs.
                App.NavPage.HideBackButton();
                StartPaymentChecking();
            }
        }

        private void HybridWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Indicator.IsVisible = false;
            Indicator.IsRunning = false;
        }

        private void StartPaymentChecking()
        {
            if (_paymentChecking)
            {
                return;
            }
            _paymentChecking = true;
            Task.Run(async () =>
            {
                // Because the flags can change while a check is awaited, they are tested again
                // before and after each check, so a return or disappearance stops the loop without
                // acting on the result.
                while (!_returning && _paymentChecking)
                {
                    if (_returning || !_paymentChecking)
                    {
                        return;
                    }
                    var check = await YandexKassaHandler.CheckPayment(_order);
                    App.ClearTestLog();
                    await MFService.OrderSetYKPayment(_order, check.Error);
                    await App.ShowTestLog(Application.Current.MainPage);
                    if (_returning || !_paymentChecking)
                    {
                        return;
                    }
                    // "pending" means the provider has not decided yet, so polling continues once
                    // a second; any other status ends polling, and a paid payment or
                    // "waiting_for_capture" counts as success here.
                    if (check.Result && _order.YKStatus != "pending")
                    {
                        _paymentChecking = false;
                        if (_order.YKPaid || _order.YKStatus == "waiting_for_capture")
                        {
                            // The loop runs off the main thread, so the page change is queued onto
                            // it.
                            Device.BeginInvokeOnMainThread(() => PaymentSuccess());
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() => PaymentFailure());
                        }
                        return;
                    }
                    await Task.Delay(1000);
                }
                // Reached only when the loop condition fails; every early return skips it.
                _paymentChecking = false;
            });
        }

        private async void PaymentSuccess()
        {
            if (done)
            {
                return;
            }
            // Set before any UI work, so a second call made while the page is being replaced
            // returns at once.
            done = true;
            hybridWebView.IsVisible = false;
            // The order joins the active client's orders, and the map page is detached before the
            // app restarts at the rebill page for this order.
            MFData.ActiveClient.Orders.Add(_order);
            App.Instance.mapPage.Parent = null;
            Application.Current.MainPage = new MainPage(new ApplyRebillPage(_order));
        }

        private async void PaymentFailure()
        {
            if (done)
            {
                return;
            }
            done = true;
            hybridWebView.IsVisible = false;
            // The user must dismiss the alert before the page is popped.
            await Application.Current.MainPage.DisplayAlert("payment-confirmtitle".Translate(), string.Format("payment-ykerror".Translate(), _order.ServiceId), "dialog-ok".Translate());
            App.NavPage.Pop();
        }
        #endregion

        public void AddressChanged()
        {
            
        }

        /// <summary>
        /// Lets a web view that reports by URL alone run the same handlers, with a null sender.
        /// </summary>
        public void DidFinishNavigation(string url)
        {
            HybridWebView_Navigated(null,
                new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, url, WebNavigationResult.Success));
        }

        /// <summary>
        /// Through this path, a reported URL can trigger the whole return and polling logic.
        /// </summary>
        public void DidStartNavigation(string url)
        {
            HybridWebView_Navigating(null,
                new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, url));
        }

        public void PageLoaded()
        {
        }

        /// <summary>
        /// Always reports true, once the user dismisses the alert.
        /// </summary>
        public async Task<bool> ShowMessage(string message)
        {
            await Application.Current.MainPage.DisplayAlert("", message, "dialog-ok".Translate());
            return true;
        }
    }
}
