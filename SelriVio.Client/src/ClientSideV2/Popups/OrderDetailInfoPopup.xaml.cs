/*
 * Shows one current order's details in a popup. The parameterless constructor builds the XAML
 * controls. The two-argument constructor chains to it, fills every label from the order and its
 * view, and attaches BtnCancel_Tapped and BtnCallToBooster_Tapped. Those handlers read OrderView
 * for the order and use OrdersView to refresh the list after a cancel.
 */
namespace SelriVio.Client.ClientSideV2.Popups
{
	using Rg.Plugins.Popup.Pages; 
	using SelriVio.Client.ClientSide.Pages.ClientPages.Models;
	using SelriVio.Client.ClientSideV2.Views;
	using SelriVio.Core;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderDetailInfoPopup : PopupPage
	{
		public OrderDetailInfoPopup()
		{
			InitializeComponent();
			// Overrides the XAML BoldGrayColor on the status label; must follow
			// InitializeComponent, which creates it.
			lbOrderStatus.TextColor = Color.FromRgb(66, 133, 244);
		}

		public OrderDetailInfoPopup(OrderView orderView, CurrentOrdersView ordersView) : this()
		{
			OrderView = orderView;
			OrdersView = ordersView;
			var order = orderView.Order;

			lbOrderCaption.Text = "order-caption".Translate();
			lbOrderNumber.Text = "№" + order.Number;
			lbOrderStatus.Text = order.Status?.Name;
			// CarImage is used only when it is already an ImageSource. Otherwise the "CarImage"
			// name is converted implicitly to an image source.
			imgCar.Source = orderView.CarImage as ImageSource ?? "CarImage";
			lbCarBrand.Text = order.Car?.CarNameOrModelName;
			lbCarModel.Text = order.Car?.Color?.Name;
			lbBoosterTimeLeftCaption.Text = "order-timeleft".Translate();
			lbBoosterTimeLeft.Text = orderView.TimeLeft ?? "order-calculatingtimeleft".Translate();
			lbCarNumberCaption.Text = "car-number".Translate();
			lbCarNumber.Text = order.Car?.Number;
			lbFuelCaption.Text = "fueltype-caption".Translate();
			lbOrderFuel.Text = order.FuelType?.Name;
			lbOrderLitersCaption.Text = "order-liters".Translate();
			// A negative Liters value means a full tank. For example, -1 shows the full-tank text.
			// Otherwise the order's own volume unit is used, falling back to
			// MFData.FuelVolumeItem.
			lbOrderLiters.Text = order.Liters < 0 ? "order-fulltank".Translate() : order.Liters + " " + (order.VolumeItem ?? MFData.FuelVolumeItem);
			lbOrderCostCaption.Text = "order-costequal".Translate();
			lbOrderCost.Text = order.Cost + " " + (order.Currency ?? MFData.FuelCurrency);
			lbOrderIntervalCaption.Text = "order-selectdeliveryperiod".Translate();
			lbOrderTimeStart.Text = order.FromDate?.ToString("HH:mm");
			lbOrderDateStart.Text = order.FromDate?.ToString("dd.MM.yyyy");
			lbOrderTimeEnd.Text = order.ToDate?.ToString("HH:mm");
			lbOrderDateEnd.Text = order.ToDate?.ToString("dd.MM.yyyy");
			lbOrderAddressCaption.Text = "map-carlocation".Translate();
			lbOrderAddress.Text = order.Address;
			lbPaymentTypeCaption.Text = "payment-title".Translate();
			lbPaymentType.Text = order.PaymentTypeName;
			lbOrderBoosterCaption.Text = "map-booster".Translate();
			// BoosterFio on the order takes precedence, and the Booster's FIO is used only when it
			// is null or empty.
			lbOrderBooster.Text = string.IsNullOrEmpty(order.BoosterFio) ? order.Booster?.FIO : order.BoosterFio;
			// The whole courier row is hidden when neither name source gives visible text.
			gridBooster.IsVisible = !string.IsNullOrWhiteSpace(lbOrderBooster.Text);
			btnCancel.Text = "dialog-cancel".Translate();

			btnCancel.Clicked += BtnCancel_Tapped;
			var callTap = new TapGestureRecognizer();
			callTap.Tapped += BtnCallToBooster_Tapped;
			imgCallBooster.GestureRecognizers.Add(callTap);
		}

		/// <summary>
		/// Set only by the two-argument constructor, and read later by the tap handlers.
		/// </summary>
		public OrderView OrderView { get; }

		public CurrentOrdersView OrdersView { get; }
	}
}
