/*
 * Shows a localized page that asks the user whether to keep the card used for an order. Accepting,
 * and then confirming a second dialog, adds the order's card to the active client's stored cards,
 * persists them, and moves to the paid-order screen. Cancelling goes to the same screen without
 * storing anything.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Core;
using SelriVio.Client.IHelpers.GoogleAnalHelper;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplyRebillPage : TrackedPage
    {
        public override string Tag => "Страница подтверждения платежа";

        Order _order;

        /// <summary>
        /// SetContent only wires controls and text and never reads _order, so running it before the
        /// assignment is harmless.
        /// </summary>
        public ApplyRebillPage(Order order)
        {
            InitializeComponent();
            SetContent();
            _order = order;
        }

        void SetContent()
        {
            imgSSLLogo.Source = ImageSource.FromFile("SSLLogo.png");
            // Leaves 30 units of the device width as margin for the conditions button.
            btnConditions.WidthRequest = StaticDeviceInfo.Width - 30;
            btnConditions.Clicked += BtnConditions_Clicked;
            btnAccept.Clicked += BtnAccept_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;

            lbPar1.Text = "applyrebill-par1".Translate();
            lbPar2.Text = "applyrebill-par2".Translate();
            lbPar3.Text = "applyrebill-par3".Translate();
            lbSecureConnection.Text = "applyrebill-secureconnection".Translate();
            lbYourDataIsSafe.Text = "applyrebill-yourdataissafe".Translate();
            btnConditions.Text = "applyrebill-showconditions".Translate();
            btnAccept.Text = "applyrebill-accept".Translate();
            btnCancel.Text = "applyrebill-cancel".Translate();
        }

        void BtnConditions_Clicked(object sender, EventArgs args)
        {
            Device.OpenUri(new Uri("http://offer-docs.example/dogovoroferta.pdf"));
        }

        async void BtnAccept_Clicked(object sender, EventArgs args)
        {
            // DisplayAlert returns true only for the accept button; declining this dialog leaves
            // the user on this page with nothing saved.
            if (await Application.Current.MainPage.DisplayAlert("applyrebill-title".Translate(), "applyrebill-agreement".Translate(), "applyrebill-accept".Translate(), "applyrebill-cancel".Translate()))
            {
                MFData.ActiveClient.PaymentCards.Add(_order.YKPaymentCard);
                // The card is appended in memory first; this call persists the whole updated list.
                MFData.ActiveClient.SavePaymentCards();
                await Application.Current.MainPage.DisplayAlert("", "applyrebill-success".Translate(), "dialog-ok".Translate());

                // A fresh NavigationPage installed as the root page replaces the current
                // navigation stack.
                App.NavPage = new NavigationPage(new OrderPayedPage(_order), true) { Title = "orderpayed-title".Translate() };
                Application.Current.MainPage = new MainPage(App.NavPage);
            }
        }

        async void BtnCancel_Clicked(object sender, EventArgs args)
        {
            App.NavPage = new NavigationPage(new OrderPayedPage(_order), true) { Title = "orderpayed-title".Translate() };
            Application.Current.MainPage = new MainPage(App.NavPage);
        }
    }
}
