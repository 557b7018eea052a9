/*
 * Shows an order's payment page, or its card-issuer page, in a hybrid web view and reacts to the
 * URL the browser lands on. The constructor stores the order and mode, then SetContent fills the
 * view and subscribes the two handlers. Navigating shows the spinner and clears
 * MFService.Authorized; Navigated hides it and branches on the URL. On a success URL the order is
 * refreshed from the server, a positive paid sum adds it to the active client's orders, and the
 * app either opens ApplyRebillPage or rebuilds MainPage around the reused map page.
 * DidStartNavigation and DidFinishNavigation send calls from outside the view's own events into
 * the same handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelriVio.Client.ExtendedControls;
using SelriVio.Client.IHelpers;
using SelriVio.Client.ServerSide;
using SelriVio.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : IHelpers.GoogleAnalHelper.TrackedPage, IWebViewParentPage
    {
        public override string Tag => "Страница оплаты";

        Order _order;
        HybridWebViewFunc _func;

        public PaymentPage(Order order, HybridWebViewFunc func)
        {
            InitializeComponent();
            Title = "payment-title".Translate();
            _order = order;
            _func = func;
            SetContent();
        }

        void SetContent()
        {
            if (_order != null)
            {
                // Payment mode loads PaymentURL; any other func value loads POTAscUrl, the page
                // that also receives PaReq, MD and TermUrl.
                hybridWebView.Uri = _func == HybridWebViewFunc.Payment ? _order.PaymentURL : _order.POTAscUrl;
                hybridWebView.Func = _func;
                hybridWebView.PaReq = _order.POTPareq;
                // MD is POTID and POTPD joined by a semicolon, so POTID 42 and POTPD 7 give
                // "42;7"; a null POTID concatenates as empty, giving ";7".
                hybridWebView.MD = _order.POTID+";"+_order.POTPD;
                hybridWebView.TermUrl = _order.POTTermUrl;
            }
            hybridWebView.Navigating += HybridWebView_Navigating;
            hybridWebView.Navigated += HybridWebView_Navigated;
            hybridWebView.ParentPage = this;

            Indicator.IsVisible = true;
            Indicator.IsRunning = true;
            Indicator.HeightRequest = 120;
            Indicator.WidthRequest = 120;
            Indicator.Color = Color.Orange;
        }

        void HybridWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Every navigation start resets the service's authorized flag and shows the spinner
            // again.
            MFService.Authorized = false;
            Indicator.IsVisible = true;
            Indicator.IsRunning = true;
        }

        async void HybridWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Indicator.IsVisible = false;
            Indicator.IsRunning = false;
            // Matching is exact string equality, so a success URL with an added query string or
            // trailing slash falls through every branch and leaves the page open.
            if (e.Url == MFPayOnline.PAYMENT_URL_OK || e.Url == "https://fuelpay.example/vponline/vreturn_3ds.php")
            {
                App.ClearTestLog();
                bool res = await MFService.RefreshOrder(_order);
                await App.ShowTestLog(Application.Current.MainPage);
                if (!res)
                {
                    await Application.Current.MainPage.DisplayAlert("payment-confirmtitle".Translate(), string.Format("payment-updateerror".Translate(), _order.ServiceId.ToString()), "dialog-ok".Translate());
                    // The shared map page is detached from its current parent before a new
                    // MainPage takes it; the same pair of steps ends every exit branch.
                    App.Instance.mapPage.Parent = null;
                    Application.Current.MainPage = new MainPage(App.Instance.mapPage);
                }
                else if(_order.PayedSum > 0)
                {
                    // Reached only when the refresh succeeded and PayedSum is above zero; a zero
                    // sum skips to the branch that just returns to the map.
                    await Application.Current.MainPage.DisplayAlert("payment-confirmtitle".Translate(), "payment-success".Translate(), "dialog-ok".Translate());
                    // A null POTID compares false here, so rebill parameters are sent only for a
                    // positive id.
                    if (_order.POTID > 0)
                    {
                        App.ClearTestLog();
                        await MFService.SendRebillTransactionParams(_order, _order.POTID.Value);
                        await App.ShowTestLog(Application.Current.MainPage);
                    }

                    // Creates the list on first use so the Add below always has a list to add to.
                    if(MFData.ActiveClient.Orders == null)
                    {
                        MFData.ActiveClient.Orders = new List<Order>();
                    }
                    MFData.ActiveClient.Orders.Add(_order);

                    // Only the primary success URL goes on to the rebill page; the other success
                    // URL returns straight to the map.
                    if (e.Url == MFPayOnline.PAYMENT_URL_OK)
                    {
                        App.NavPage.Push(new ApplyRebillPage(_order));
                    }
                    else
                    {
                        App.Instance.mapPage.Parent = null;
                        Application.Current.MainPage = new MainPage(App.Instance.mapPage);
                    }
                }
                else
                {
                    App.Instance.mapPage.Parent = null;
                    Application.Current.MainPage = new MainPage(App.Instance.mapPage);
                }
            }
            else if (e.Url == MFPayOnline.PAYMENT_URL_FAIL)
            {
                await Application.Current.MainPage.DisplayAlert("payment-confirmtitle".Translate(), string.Format("payment-error".Translate(), _order.ServiceId.ToString()), "dialog-ok".Translate());
                App.Instance.mapPage.Parent = null;
                Application.Current.MainPage = new MainPage(App.Instance.mapPage);
            }
            else if(e.Url == "https://fuelpay.example/minus_otmenatrzaction")
            {
                App.Instance.mapPage.Parent = null;
                Application.Current.MainPage = new MainPage(App.Instance.mapPage);
            }
        }

        public void AddressChanged()
        {

        }

        public void PageLoaded()
        {

        }

        public async Task<bool> ShowMessage(string message)
        {
            // Always reports true once the user dismisses the alert.
            await Application.Current.MainPage.DisplayAlert("", message, "dialog-ok".Translate());
            return true;
        }

        public void DidStartNavigation(string url)
        {
            // The url is dropped because the Navigating handler ignores its arguments.
            HybridWebView_Navigating(null, new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, null));
        }

        public void DidFinishNavigation(string url)
        {
            // The url is passed through so the Navigated branching works exactly as it does for
            // the view's own event.
            HybridWebView_Navigated(null, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, url, WebNavigationResult.Success));
        }
    }
}
