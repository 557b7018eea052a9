/*
 * Displays a fueling order for one car and turns the user's choices into an Order. The panel has a
 * fuel-type picker, a full-tank switch, a litre entry and a cost line. UpdateInfo loads a car and
 * sets the mode. After that, picker changes, litre edits and switch toggles all run CalcTotalSum,
 * which rewrites the shared fields curFuel, totalLitres, fuelSum, serviceSum and totalSum.
 * BtnAction_Clicked reads those same fields to check the volume and then fills the Order. It opens
 * date selection for a new order or payment for an order whose delivery period is already chosen.
 * CloseView clears Car and Order and asks the map page to hide the panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class OrderDetailInfo : TrackedView
    {
        public override string Tag => "Окно детальной информации";
        public bool IsOpen { get; set; } // false

        /// <summary>
        /// NewOrder shows an editable volume. BeforeCommit freezes the volume and shows the chosen
        /// delivery period. UpdateInfo has no layout branch for InProgress, so in that mode the
        /// button and fields keep their previous state.
        /// </summary>
        public enum OrderDetailType
        {
            NewOrder,
            BeforeCommit,
            InProgress
        }

        public OrderDetailType OrderType { get; private set; }
        public ScrollView SView => scrollView;
        public StackLayout Container => mainSL;
        /// <summary>
        /// Loaded once per instance. UpdateInfo fills the picker from this list in the same order,
        /// but CalcTotalSum maps the selection back by Name, so when two entries share a name the
        /// first one wins.
        /// </summary>
        List<FuelType> FuelTypes = MFData.GetFuelTypes();
        /// <summary>
        /// Compared against the last character of each edit in LbFuelVolume_TextChanged.
        /// </summary>
        List<string> StrDigits = new List<string>() { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

        #region Информация для построения заказа
        decimal totalSum; // вся сумма
        decimal fuelSum; // сумма за топливо без учета скидки на топливо
        decimal serviceSum; // сумма на обслуживание

        decimal fuelDiscount;

        decimal litersForFullTank; // заправка до полного бака в литрах
        /// <summary>
        /// Holds -1 when full tank is on and the car has no known tank volume. Otherwise it holds
        /// the tank volume or the parsed entry.
        /// </summary>
        int totalLitres; // всего литров
        FuelType curFuel = null;
        #endregion

        /// <summary>
        /// Set only around the programmatic switch reset in UpdateInfo.
        /// </summary>
        bool blockToggleEvent;

        public Car Car;
        public Order Order;

        /// <summary>
        /// Each construction overwrites this, so it points at the most recently built panel.
        /// </summary>
        public static OrderDetailInfo Instance;

        /// <summary>
        /// InitializeComponent must run before Initialize, because Initialize sizes and wires the
        /// named XAML elements it creates.
        /// </summary>
        public OrderDetailInfo()
        {
            InitializeComponent();
            Initialize();
            Instance = this;
        }

        private void Initialize()
        {
            btnAction.WidthRequest = StaticDeviceInfo.Width * 0.7;
            Margin = new Thickness(0, 0, 0, 0);
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnGrid.HeightRequest = 50;
                lbFuelVolume.Padding = new Thickness(15, 0, 0, 0);
                lbFuelVolume.HeightRequest = 45;
                swFullTank.Margin = new Thickness(10, -5, 0, 0);
                VerticalOptions = LayoutOptions.EndAndExpand;
            }

            // The button, btnGrid and both caption labels all feed the same handler. The Opacity
            // guard inside it blocks a second entry while one call is still awaiting.
            btnAction.Clicked += BtnAction_Clicked;
            var closeGesture = new TapGestureRecognizer();
            closeGesture.Tapped += Close_Tapped;
            imgClose.GestureRecognizers.Add(closeGesture);
            var btnClick = new TapGestureRecognizer();
            btnClick.Tapped += BtnAction_Clicked;
            btnGrid.GestureRecognizers.Add(btnClick);
            lbBtnCaption.GestureRecognizers.Add(btnClick);
            lbBtnDateCaption.GestureRecognizers.Add(btnClick);
            lbFuelVolume.TextChanged += LbFuelVolume_TextChanged;
            // The numeric keyboard can still offer separators, so LbFuelVolume_TextChanged also
            // reverts any edit that ends in a non-digit.
            lbFuelVolume.Keyboard = Keyboard.Numeric;
            #region Попап для выбора машины через нажатие на картинку машинки
            var tapChangeCar = new TapGestureRecognizer();
            tapChangeCar.Tapped += ChangeCarTapped;
            slCarIco.GestureRecognizers.Add(tapChangeCar);
            imgCarIco.GestureRecognizers.Add(tapChangeCar);
            #endregion
            UpdateTranslations();
            pkrFuel.PickerControl.Title = Core.StringExtension.Translate("addcar-selectfueltype");

            pkrFuel.PickerControl.SelectedIndexChanged += PickerControl_SelectedIndexChanged;
            // On iOS the switch ignores direct touches and the whole gridSwitch row toggles it.
            // The IsEnabled check makes taps do nothing in BeforeCommit mode, where the switch is
            // disabled.
            if (Device.RuntimePlatform == Device.iOS)
            {
                swFullTank.InputTransparent = true;
                var swHandler = new TapGestureRecognizer();
                swHandler.Tapped += (s, e) =>
                {
                    if (swFullTank.IsEnabled)
                        swFullTank.IsToggled = !swFullTank.IsToggled;
                };
                gridSwitch.GestureRecognizers.Add(swHandler);
            }
        }

        public void UpdateTranslations()
        {
            lbFullTankCaption.Text = Core.StringExtension.Translate("order-fulltank");
            lbPriceCaption.Text = Core.StringExtension.Translate("order-costequal");
            lbLitresCaption.Text = Core.StringExtension.Translate("order-liters");
            lbBtnCaption.Text = Core.StringExtension.Translate("order-fill");
            lbFuelVolume.Placeholder = Core.StringExtension.Translate("order-liters");
        }

        /// <summary>
        /// Replaces the whole main page with a new navigation stack rooted at the car list.
        /// OnAppearing is then called by hand on that page.
        /// </summary>
        void ChangeCarTapped(object sender, EventArgs e)
        {
            var nextPage = new ClientCarsPage(true);
            App.NavPage = new NavigationPage(nextPage, false) { Title = Core.StringExtension.Translate("order-selectcar") };
            Application.Current.MainPage = new MainPage(App.NavPage);
            nextPage.OnAppearing();
        }

        private void PickerControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            CalcTotalSum();
        }

        /// <summary>
        /// Resets the totals, then picks a fuel: the picker selection by name, or else the car's
        /// own fuel type by name from MFData.FuelTypes. Example: full tank with TankVolume 50 at
        /// price 52.30 gives 2615.00. Full tank with no tank volume, FullTankCost 3000 and price 50
        /// gives litersForFullTank 60.00 while totalLitres stays -1. A manual entry of "25" at
        /// 52.30 gives 1307.50. The fee is then added on top.
        /// </summary>
        void CalcTotalSum()
        {
            fuelSum = 0;
            serviceSum = 0;
            totalSum = 0;
            fuelDiscount = 0;
            // Organisation clients see no price or discount rows.
            lbPriceCaption.IsVisible = !MFService.IsOrg;
            lbPrice.IsVisible = !MFService.IsOrg;
            lbDiscountCaption.IsVisible = !MFService.IsOrg;
            lbDiscount.IsVisible = !MFService.IsOrg;
            // выбран тот тип топлива который сейчас выбран вместо того какой в машине
            if (pkrFuel.PickerControl.SelectedIndex != -1)
                curFuel = FuelTypes.FirstOrDefault(x => x.Name == pkrFuel.PickerControl.Items[pkrFuel.PickerControl.SelectedIndex]);
            else
                curFuel = null;
            if (curFuel == null)
                curFuel =
                    MFData.FuelTypes.FirstOrDefault(x => x.Name == Car?.FuelType?.Name);
            decimal fuelPrice = curFuel?.Price ?? 0;
            // Сумма за услуги (топливо)
            serviceSum = curFuel?.ServiceFee ?? 0;

            if (swFullTank.IsToggled)
            {
                // The -1 survives only if the car has no positive TankVolume. BtnAction_Clicked
                // then skips the minimum check through its totalLitres >= 0 test, and -1 also
                // passes the zero and maximum checks.
                totalLitres = -1; // -1 считается, как заправка до полного бака
                if (Car?.TankVolume > 0)
                {
                    totalLitres = Car.TankVolume.Value;
                    fuelSum = Math.Round(fuelPrice * totalLitres, 2);
                    litersForFullTank = totalLitres;
                    lbLitresCommit.Text = Core.StringExtension.Translate("order-fulltank") + "(" + totalLitres.ToString() + MFData.FuelVolumeItem + ")";
                }
                else
                {
                    
                    // With no tank volume, the fuel's FullTankCost is the cost. Litres are derived
                    // from it only when the price is positive, which avoids dividing by zero.
                    fuelSum = curFuel?.FullTankCost ?? 0;
                    if (fuelPrice > 0)
                    {
                        litersForFullTank = Math.Round((curFuel?.FullTankCost ?? 0) / fuelPrice, 2);
                        lbLitresCommit.Text = Core.StringExtension.Translate("order-fulltank") + "(" + litersForFullTank.ToString() + MFData.FuelVolumeItem + ")";
                    }
                    else
                        lbLitresCommit.Text = Core.StringExtension.Translate("order-fulltank");
                }
                // The entry mirrors the caption. When the switch was turned on through
                // swFullTank_Toggled, the entry is already disabled, so its TextChanged handler
                // returns before it can recalculate.
                lbFuelVolume.Text = lbLitresCommit.Text;
            }
            else
            {
                // A failed parse, including empty text, leaves 0 litres and a zero fuel sum. The
                // volume checks in BtnAction_Clicked then refuse that 0.
                int.TryParse(lbFuelVolume.Text, out totalLitres);
                fuelSum = Math.Round(fuelPrice * totalLitres, 2);
                lbLitresCommit.Text = totalLitres.ToString() + MFData.FuelVolumeItem;
            }
            fuelDiscount = 0;
            if (fuelDiscount > fuelSum)
                fuelDiscount = fuelSum;
            // Example: fuelSum 1307.50 and serviceSum 150 give 1457.50, shown with
            // MFData.FuelCurrency appended.
            totalSum = fuelSum - fuelDiscount + serviceSum;
            lbPrice.Text = totalSum.ToString() + " " + MFData.FuelCurrency;
            lbDiscount.Text = fuelDiscount.ToString() + " " + MFData.FuelCurrency;
            lbDiscountCaption.IsVisible = false;
            lbDiscount.IsVisible = false;
        }

        /// <summary>
        /// Only the last character is tested. If typing "12" then "," gives "12,", the text is set
        /// back to "12". That reassignment raises this event again with a digit at the end, and
        /// that second pass recalculates.
        /// </summary>
        private void LbFuelVolume_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!lbFuelVolume.IsEnabled)
                return;

            // Empty or null text skips the digit test and recalculates with 0 litres.
            if (e.NewTextValue != null && e.NewTextValue.Length > 0)
            {
                if (!StrDigits.Contains(e.NewTextValue[e.NewTextValue.Length - 1].ToString()))
                {
                    lbFuelVolume.Text = e.OldTextValue;
                    return;
                }
            }

            CalcTotalSum();
        }

        public void Close_Tapped(object sender, EventArgs e)
        {
            CloseView();
        }

        /// <summary>
        /// Car and Order are cleared before the await. If the button is tapped after closing,
        /// BtnAction_Clicked returns at its Car null test. Any exception from hiding the panel is
        /// caught and ignored.
        /// </summary>
        public async void CloseView()
        {
            Order = null; Car = null;
            try
            {
                await App.Instance.mapPage.HideDetailInfo();
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Sets Car and OrderType first, because CalcTotalSum and the button handler read them.
        /// Setting SelectedIndex fires SelectedIndexChanged, which already runs CalcTotalSum. The
        /// explicit call below recalculates again after the discount caption is set.
        /// </summary>
        public void UpdateInfo(Car car, OrderDetailType orderType, Order order = null)
        {
            mainSL.Margin = new Thickness(0,0,0,0);
            Car = car;
            OrderType = orderType;
            if (Car != null)
            {
                lbCarName.Text = Car.ModelFullName;
                lbCarInfo.Text = Car.FuelType?.Name;
                if (Car.Photo != null)
                {
                    var image = Car.Photo;
                    imgCarIco.Source = ImageSource.FromStream(() => new MemoryStream(image));
                }

                pkrFuel.PickerControl.Items.Clear();
                for (int i = 0; i < FuelTypes.Count; i++)
                {
                    pkrFuel.PickerControl.Items.Add(FuelTypes[i].Name.ToString());
                }
                // FindIndex returns -1 when the car's fuel Id is missing from FuelTypes. The
                // picker then shows its title, which is the car's fuel name when one exists.
                pkrFuel.PickerControl.SelectedIndex = FuelTypes.FindIndex(x => x.Id == car?.FuelType?.Id);
                if (pkrFuel.PickerControl.SelectedIndex == -1)
                    pkrFuel.PickerControl.HasTitle = true;
                else
                    pkrFuel.PickerControl.HasTitle = false;
                if (car.FuelType != null)
                    pkrFuel.PickerControl.Title = car.FuelType.Name;
            }
            // CalcTotalSum hides this caption afterwards, so the text is prepared but not shown.
            lbDiscountCaption.Text = Core.StringExtension.Translate("order-discountequal") + " " + MFData.ActiveClient.Discount.ToString() + "%";
            CalcTotalSum();
            if (orderType == OrderDetailType.NewOrder) // нажали выбрать период доставки
            {
                btnAction.Text = Core.StringExtension.Translate("order-selectdeliveryperiod");
                slBtnCaption.IsVisible = false;
                lbFuelVolume.IsVisible = true;
                // Resetting the switch to off raises Toggled when it was on. That call re-enables
                // and clears the entry and recalculates.
                blockToggleEvent = true;
                swFullTank.IsToggled = false;
                blockToggleEvent = false;
                gridLitresCommit.IsVisible = false;
                gridSwitch.IsVisible = true;
                swFullTank.IsEnabled = true;

            }
            else
            if (orderType == OrderDetailType.BeforeCommit) // выбрали период доставки и тепрь нужно поставить заказ
            {
                // BeforeCommit needs an order. Without one, the panel keeps the layout from the
                // previous call.
                if (order == null)
                    return;
                Order = order;
                btnAction.Text = "";
                slBtnCaption.IsVisible = true;
                // The period is shown from FromDate to ToDate as day.month and hours:minutes, so
                // both dates must have values here.
                lbBtnDateCaption.Text = order.FromDate.Value.ToString("dd.MM HH:mm") + " - " + order.ToDate.Value.ToString("dd.MM HH:mm");
                btnAction.Opacity = 1;
                lbFuelVolume.IsVisible = false;
                swFullTank.IsEnabled = false;
                // A manual volume shows the committed-litres line. A full-tank order shows the
                // disabled switch row instead.
                gridLitresCommit.IsVisible = !swFullTank.IsToggled;
                gridSwitch.IsVisible = swFullTank.IsToggled;

                lbBtnDateCaption.HorizontalOptions = LayoutOptions.Center;
                lbBtnDateCaption.HorizontalTextAlignment = TextAlignment.Center;
                lbBtnCaption.HorizontalTextAlignment = TextAlignment.Center;
            }
             
        }

        /// <summary>
        /// Disables the entry while full tank is on. When the switch is turned off, the entry is
        /// already enabled, so clearing its text also fires TextChanged and a second recalculation.
        /// </summary>
        private void swFullTank_Toggled(object sender, ToggledEventArgs e)
        {
            lbFuelVolume.IsEnabled = !swFullTank.IsToggled;
            lbFuelVolume.Text = "";
            CalcTotalSum();
        }

        /// <summary>
        /// Opacity doubles as the busy flag: below 1 means a call is in progress. The order of
        /// checks is price (non-organisation clients only), then minimum, maximum and zero litres.
        /// The first failing check shows a translated alert and stops.
        /// </summary>
        async void BtnAction_Clicked(object sender, EventArgs e)
        {
            if (Car == null || btnAction.Opacity < 1)
                return;
            btnAction.Opacity = 0.7;
            try
            {
                CalcTotalSum();
                // The limits fall back to the FuelType constants when no fuel is resolved.
                decimal minLitres = curFuel?.MinQuantity ?? FuelType.MIN_QUANTITY;
                decimal maxLitres = curFuel?.MaxQuantity ?? FuelType.MAX_QUANTITY;
                if (!MFService.IsOrg)
                {
                    if ((curFuel?.Price ?? 0) <= 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("",
                            "order-fuelnotavailableforregion".Translate(),
                            "dialog-ok".Translate());
                        return;
                    }
                }

                if (totalLitres >= 0 && totalLitres < minLitres)
                {
                    string msg = "order-minvolumemustnotbeless".Translate();
                    // If the translated text does not fit string.Format, the placeholders are
                    // replaced by plain text instead.
                    try
                    {
                        msg = string.Format(msg,
                            minLitres,
                            MFData.FuelVolumeItem);
                    }
                    catch
                    {
                        msg = msg
                            .Replace("{0}", minLitres.ToString())
                            .Replace("{1}", MFData.FuelVolumeItem);
                    }

                    await Application.Current.MainPage.DisplayAlert("", msg, "dialog-ok".Translate());
                    return;
                }
                if (totalLitres > maxLitres)
                {
                    string msg = "order-maxvolumemustnotbemore".Translate();
                    try
                    {
                        msg = string.Format(msg, 
                            maxLitres,
                            MFData.FuelVolumeItem);
                    }
                    catch
                    {
                        msg = msg
                            .Replace("{0}", maxLitres.ToString())
                            .Replace("{1}", MFData.FuelVolumeItem);
                    }
                    await Application.Current.MainPage.DisplayAlert("", msg, "dialog-ok".Translate());
                    return;
                }
                if (totalLitres == 0)
                {
                    await Application.Current.MainPage.DisplayAlert("", "msg-emptyparams".Translate(), "dialog-ok".Translate());
                    return;
                }
                // Builds a fresh Order from the current calculation. The map page's car location
                // supplies the address, with line breaks joined by commas, and coordinates default
                // to 0. Control then moves to date selection on a new navigation stack.
                if (OrderType == OrderDetailType.NewOrder)
                {
                    Order = new Order();

                    Order.Status = MFData.GetOrderStatuses()?.FirstOrDefault(x => x.Id == 0);
                    Order.MessageBefore15Min = MFData.ActiveClient.SendMessageBefore15Min;
                    Order.CallBefore10Min = MFData.ActiveClient.CallBefore10Min;
                    Order.Address = App.Instance.mapPage.CarLocation?.Address?.Replace(Environment.NewLine, ", ");
                    // Records the platform, the organisation marker and the app version from
                    // IAPIHelper in the order text.
                    Order.AdditionalInfo =
                        "ЗАКАЗ ИЗ МОБИЛЬНОГО ПРИЛОЖЕНИЯ " + (MFService.IsOrg ? "ДЛЯ ЮР.ЛИЦ " : "") + Device.RuntimePlatform +
                        " " + DependencyService.Get<IAPIHelper>().GetAppVersion();
                    Order.Latitude = App.Instance.mapPage.CarLocation?.Latitude ?? 0;
                    Order.Longitude = App.Instance.mapPage.CarLocation?.Longitude ?? 0;
                    Order.OrderDate = DateTime.Now;
                    Order.Car = Car;
                    Order.Liters = totalLitres;
                    Order.FuelCost = fuelSum - fuelDiscount;
                    Order.ServiceCost = serviceSum;
                    Order.Cost = totalSum;
                    Order.FuelType = curFuel;
                    Order.LitersForFullTank = litersForFullTank;

                    App.NavPage = new NavigationPage(new SelectDatePage(Order), true)
                    { Title = "order-selectdate".Translate() };
                    App.Instance.MainPage = new MainPage(App.NavPage);
                }

                // Updates the Order received in UpdateInfo with the current car, litres, cost and
                // fuel. Address and the split fuel and service costs keep the values set when the
                // order was created.
                if (OrderType == OrderDetailType.BeforeCommit)
                {
                    Order.OrderDate = DateTime.Now;
                    Order.Car = Car;
                    Order.Liters = totalLitres;
                    Order.Cost = totalSum;
                    Order.FuelType = curFuel;

                    App.NavPage = new NavigationPage(new PaymentCardPage(Order), false)
                    { Title = "order-additionalparams".Translate() };
                    App.NavPage.ShowBackButton();
                    Application.Current.MainPage = new MainPage(App.NavPage);
                }
            }
            finally
            {
                // Runs after navigation and after every early return, so the button becomes usable
                // again.
                btnAction.Opacity = 1;
            }
        }

    }
}
