/*
 * Shows the screen for a paid order. It fills its labels with translated text and the order's time
 * window, and its button rebuilds the main page around the shared map page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using SelriVio.Client.ClientSideV2.Views;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPayedPage : TrackedPage
    {
        public override string Tag
        {
            get { return "Страница 'заказ оплачен'"; }
        }

        public OrderPayedPage(Order order)
        {
            InitializeComponent();
            Initialize(order);
        }

        private void Initialize(Order order)
        {
            // The button is 70% of the device width; a width of 300 gives 210.
            btnBack.WidthRequest = StaticDeviceInfo.Width * 0.7;

            if(order != null)
            {
                // Both dates are read with .Value, so each must have a value whenever an order is
                // passed. The output looks like "05.03 14:00 - 05.03 16:00".
                lbDatetime.Text = order.FromDate.Value.ToString("dd.MM HH:mm") + " - " + order.ToDate.Value.ToString("dd.MM HH:mm");
            }

            if (Device.RuntimePlatform == "iOS")
            {
                btnBack.HeightRequest = 50;
            }

            lbThankYou.Text = "orderpayed-thankyou".Translate();
            lbConfirmed.Text = "orderpayed-confirmed".Translate();
            lbDatetimeCaption.Text = "orderpayed-carwillbefilledat".Translate();
            btnBack.Text = "orderpayed-gotomain".Translate();
        }

        private void btnBack_Clicked(object sender, EventArgs e)
        {
            // Clears the map page's parent so the same instance can be placed in the new MainPage
            // below.
            App.Instance.mapPage.Parent = null;
            App.Instance.mapPage.blockDetaiInfo = false;

            // The detail view is closed only when an instance exists.
            OrderDetailInfo.Instance?.CloseView();

            Application.Current.MainPage = new MainPage(App.Instance.mapPage);
        }
    }
}
