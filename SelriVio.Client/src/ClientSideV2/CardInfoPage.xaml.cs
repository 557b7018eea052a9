/*
 * Sets up a card-entry form. After the XAML controls are built, Initialize sizes the accept
 * button, gives the card fields numeric keyboards, hooks the card number, CVC and expiry fields to
 * CreditCardHelper text-change handlers, wires a tap on the scan image, and fills captions and
 * placeholders from translated keys. Pressing accept swaps the application's main page for a new
 * MainPage that wraps the app's map page.
 */
using SelriVio.Client.IHelpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using SelriVio.Core;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.ClientSide.Helper;
using SelriVio.Client.IHelpers.GoogleAnalHelper;

namespace SelriVio.Client.ClientSideV2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardInfoPage : TrackedPage
    {
        public override string Tag => "Страница информации о карте";

        public CardInfoPage()
        {
            // Must run before Initialize, because the named controls it configures are only
            // created by the XAML load.
            InitializeComponent();
            Initialize();
            UpdateInfo();
        }

        private void Initialize()
        {
            // Button width follows the device width, e.g. a width of 400 gives 280.
            btnAccept.WidthRequest = StaticDeviceInfo.Width * 0.7;
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnAccept.HeightRequest = 50;
            }
            btnAccept.Clicked += BtnAccept_Clicked;

			lbCardNumber.Padding = new Thickness(10, 0, 0, 0);
            lbCardNumber.Keyboard = Keyboard.Numeric;
            lbCVC.Keyboard = Keyboard.Numeric;
            lbExpireDate.Keyboard = Keyboard.Numeric;

			lbCardNumber.TextChanged += CreditCardHelper.CreditCardNumber_Changed;
			lbCVC.TextChanged += CreditCardHelper.CreditCardCVC_Changed;
			lbExpireDate.TextChanged += CreditCardHelper.CreditCardExpireDate_Changed;

            var scanCardTapGuest = new TapGestureRecognizer();
            scanCardTapGuest.Tapped += ScanCardImg_Tapped;
            scanCardImg.GestureRecognizers.Add(scanCardTapGuest);

            lbCardNumberCaption.Text = "card-number".Translate();
            
            lbCardNumber.Placeholder = "card-number-placeholder".Translate();
            lbCardPeriodCaption.Text = "card-period".Translate();
			lbExpireDate.Placeholder = "card-period-placeholder".Translate();

            lbCardholderCaption.Text = "card-owner".Translate();
            lbName.Placeholder = "card-owner-placeholder".Translate();

            btnAccept.Text = "applyrebill-accept".Translate();

        }

        private async void ScanCardImg_Tapped(object sender, EventArgs e)
		{
		}

        private void UpdateInfo()
        {

		}

        private void BtnAccept_Clicked(object sender, EventArgs e)
        {
            // Detaches the map page from its current parent so the same instance can be attached
            // under the new MainPage.
            App.Instance.mapPage.Parent = null;
			Application.Current.MainPage = new MainPage(App.Instance.mapPage);
		}

        private string GetCardImage(CreditCardType type)
        {
            // Visa and Mastercard get their own images; every other type falls back to the generic
            // template image.
            switch (type)
            {
                case CreditCardType.Visa: 
                    return "Card_VISA1x.png";
                case CreditCardType.Mastercard: 
                    return "MasterCard.png";
                default:
                    return "CreditCardTemplate.png";
            }
        }
	}
}
