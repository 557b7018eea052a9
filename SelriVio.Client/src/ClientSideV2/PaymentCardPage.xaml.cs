/*
 * Lets a customer choose how to pay for an order and shows how its price is built from the fuel
 * price, the delivery fee and discounts. The constructor saves the order's cost, then Initialize
 * wires the handlers. Unless MFService.IsOrg is set, Initialize also preselects the first payment
 * type that MFData allows, renders the cost breakdown with personal and time-of-day discounts, and
 * calls CalculateOrderCost. The selected option is written to Order.IsCash, the matching time
 * discount to discountByLiterByTime, and a validated promo to curPromo. Validating a promo also
 * ends in a CalculateOrderCost call.
 */
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Core;
using SelriVio.Core.BusinessLayer.ObjectModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentCardPage : IHelpers.GoogleAnalHelper.TrackedPage
    {
        Order Order;
        /// <summary>
        /// Tri-state flag that is reset to null on every edit of the promo text.
        /// </summary>
        bool? PromoIsValid;
        /// <summary>
        /// Receives order.Cost in the constructor, so the 0 initializer is overwritten before any
        /// other code reads it.
        /// </summary>
        decimal? OldOrderCost = 0;
        /// <summary>
        /// Per-unit discount amounts. The personal and time-based values are filled by
        /// RenderCostCalculation and keep their default of 0 when no rule applies.
        /// </summary>
        decimal discountByLiterPersonal, discountByLiterByTime, discountByLiterByPromo, discountServiceByPromo;
        /// <summary>
        /// Cleared on every validation tap and set only when the promo lookup returns no error
        /// text.
        /// </summary>
        PromoCodeInfo curPromo;

        decimal totalCost, fuelByLiterCost, fuelTotalCost, serviceCost; //итоговая стоимость бензина и услуге

        public override string Tag { get { return "Дополнительные параметры оплаты"; } }
        public PaymentCardPage(Order order)
        {
            InitializeComponent();
            Order = order;
            // Captured before Initialize runs, because Initialize calls the cost calculation.
            OldOrderCost = order.Cost;
            Initialize();
        }
        void Initialize()
        {
            // The button spans 70% of the device width, and iOS also gets a fixed height of 50.
            btnPay.WidthRequest = StaticDeviceInfo.Width * 0.7;
            btnPay.Clicked += BtnPay_Clicked;
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnPay.HeightRequest = 50;
            }
            // For org accounts, the payment choice, breakdown and summary are hidden and the
            // branch below is skipped, so no option is preselected and Order.IsCash keeps the
            // value it arrived with.
            checkBox0.IsVisible = !MFService.IsOrg;
            checkBox1.IsVisible = !MFService.IsOrg;
            checkBox2.IsVisible = !MFService.IsOrg;
            slCostCalculation.IsVisible = !MFService.IsOrg;
            slSummary.IsVisible = !MFService.IsOrg;
            if (!MFService.IsOrg)
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += ValidatePromoImg_Tapped;
                ValidatePromoImg.GestureRecognizers.Add(tapGestureRecognizer);
                lbPromoCode.TextChanged += LbPromoCode_TextChanged;
                // Order matters: the payment option is set first, then RenderCostCalculation fills
                // the discount fields and promo visibility, and only then does CalculateOrderCost
                // run.
                SetCheckBoxes();
                RenderCostCalculation();
                CalculateOrderCost();
            }
            lbPayByCard.Text = "payment-bycard".Translate();
            lbPayByCashLater.Text = "payment-bycashlater".Translate();
            lbPayByCardLater.Text = "payment-bycardlater".Translate();
            lbComment.Text = "payment-ordercomment".Translate();
            lbCostCalc.Text = "payment-costcalculation".Translate();
            lbPersonalDiscount.Text = "payment-personaldiscount".Translate();
            lbPromo.Text = "payment-usepromo".Translate();
            lbTotalCost.Text = "payment-totalcost".Translate();
            btnPay.Text = "payment-accept".Translate();
            lbPromoCode.Placeholder = "payment-usepromo-placeholder".Translate();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.NavPage.Title = "order-additionalparams".Translate();
            // Runs on every appearance of the page, not only on first display.
            GetCustomerCards();
        }


        void SetCheckBoxes()
        {
            // The button stays dimmed until an option has been selected.
            btnPay.Opacity = 0.4;
            // One recognizer is shared by all three boxes, and CheckBoxTapped works out which box
            // was tapped from the sender.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += CheckBoxTapped;
            checkBox0.GestureRecognizers.Add(tapGestureRecognizer);
            checkBox1.GestureRecognizers.Add(tapGestureRecognizer);
            checkBox2.GestureRecognizers.Add(tapGestureRecognizer);
            // Payment type codes 0, 1 and 2 in MFData.PaymentTypes enable checkBox0, checkBox1 and
            // checkBox2 in turn.
            checkBox0.IsEnabled = MFData.PaymentTypes.Contains(0);
            checkBox1.IsEnabled = MFData.PaymentTypes.Contains(1);
            checkBox2.IsEnabled = MFData.PaymentTypes.Contains(2);
            // The first enabled option is selected by calling the tap handler directly. If none is
            // enabled, nothing is selected and the button stays dimmed.
            if (checkBox0.IsEnabled)
                CheckBoxTapped(checkBox0, null);
            else if (checkBox1.IsEnabled)
                CheckBoxTapped(checkBox1, null);
            else if (checkBox2.IsEnabled)
                CheckBoxTapped(checkBox2, null);
        }
        void CheckBoxTapped(object sender, EventArgs e)
        {
            // chkImage is the tapped option's image and chk1 and chk2 are the other two, which get
            // cleared so that only one option is ever checked.
            CheckedImage chkImage = null, chk1 = null, chk2 = null;
            if (sender == checkBox0)
            {
                chkImage = imgAcceptConditionCheck0; chk1 = imgAcceptConditionCheck1; chk2 = imgAcceptConditionCheck2;
            }
            else if (sender == checkBox1)
            {
                chkImage = imgAcceptConditionCheck1; chk1 = imgAcceptConditionCheck0; chk2 = imgAcceptConditionCheck2;
            }
            else if (sender == checkBox2)
            {
                chkImage = imgAcceptConditionCheck2; chk1 = imgAcceptConditionCheck1; chk2 = imgAcceptConditionCheck0;
            }
            chkImage.Source = ImageSource.FromFile("LightGrayCheck.png");
            chkImage.IsChecked = true;
            chk1.Source = null;
            chk1.IsChecked = false;
            chk2.Source = null;
            chk2.IsChecked = false;
            // Encodes the choice as a number: checkBox0 gives 0, checkBox1 gives 1 and checkBox2
            // gives 2, because only one image can be checked.
            Order.IsCash = (short)((imgAcceptConditionCheck1.IsChecked ? 1 : 0) + (imgAcceptConditionCheck2.IsChecked ? 2 : 0));
            btnPay.Opacity = 1;
        }

        #region CalcCost
        void RenderCostCalculation()
        {
            //слой со стоимостью топлива и доставки
            FuelBaseNameLb.Text = "payment-fuelcost".Translate() + " " + Order.FuelType.Name;
            FuelBaseCostLb.Text = Order.FuelType.Price.ToString() + " " + MFData.FuelCostItem;
            ServiceBaseNameLb.Text = "payment-deliverycost".Translate();
            ServiceBaseCostLb.Text = Order.FuelType.ServiceFee.ToString() + " " + MFData.FuelCurrency;
            //рендер скидок
            discountByLiterPersonal = Math.Round(Order.FuelType.Price * MFData.ActiveClient.Discount / 100, 2);
            // The personal discount is Price * Discount / 100 rounded to 2 places. For example, a
            // price of 45 with 3% gives 1.35. The row is hidden when the result is 0.
            slPersonalDiscount.IsVisible = discountByLiterPersonal > 0;
            PersonalDiscountLb.Text = MFData.ActiveClient.Discount + "% (" + discountByLiterPersonal + " " + MFData.FuelCostItem + ")";

            //по времени
            List<FuelTypeDiscountByTime> discountsByTime = Order.FuelType.DiscountByTime;
            // Clearing first keeps rows from stacking if the breakdown is rendered again.
            slTimeDiscount.Children.Clear();
            if (discountsByTime == null || discountsByTime.Count == 0)
            {
                // Returning here leaves PromoSL visibility unchanged and discountByLiterByTime at
                // 0.
                return;
            }
            Grid grid = new Grid() { };
            var now = DateTime.Now;
            // Promo entry stays allowed unless the matched rule sets PromoAllowed to false.
            var promoIsAllowed = true;
            // Only the first matching rule is applied. Later rules are still listed, but without a
            // check mark.
            bool discountIsSet = false;
            for (int i = 0; i < discountsByTime.Count; i++)
            {
                var dbt = discountsByTime[i];
                var discountIsActive = false;
                if (!discountIsSet)
                {
                    // For rules with ConsiderTime, the current clock time is tested against the
                    // rule's window for today.
                    if (dbt.ConsiderTime)
                    {
                        var d1 = new DateTime(now.Year, now.Month, now.Day, dbt.TimeFrom.Value.Hours, dbt.TimeFrom.Value.Minutes, 0);
                        var d2 = new DateTime(now.Year, now.Month, now.Day, dbt.TimeTo.Value.Hours, dbt.TimeTo.Value.Minutes, 0);
                        // A window that crosses midnight ends the next day. For 22:00-06:00 at
                        // 02:00, today 22:00 to tomorrow 06:00 misses, so the window is shifted
                        // back a day to yesterday 22:00 to today 06:00, and 02:00 matches.
                        if (dbt.TimeFrom.Value > dbt.TimeTo.Value)
                            d2 = d2.AddDays(1);
                        discountIsActive = now >= d1 && now <= d2;
                        if (!discountIsActive)
                        {
                            if (dbt.TimeFrom.Value > dbt.TimeTo.Value)
                            {
                                d1 = d1.AddDays(-1);
                                d2 = d2.AddDays(-1);
                                discountIsActive = (now >= d1 && now <= d2);
                            }
                        }
                    }
                    if (!discountIsActive)
                    {
                        // Also runs for rules without ConsiderTime. It matches when both the
                        // order's FromDate and ToDate fall inside the window built on FromDate's
                        // day, with the same midnight handling.
                        var d1 = new DateTime(Order.FromDate.Value.Year, Order.FromDate.Value.Month, Order.FromDate.Value.Day, dbt.TimeFrom.Value.Hours, dbt.TimeFrom.Value.Minutes, 0);
                        var d2 = new DateTime(Order.FromDate.Value.Year, Order.FromDate.Value.Month, Order.FromDate.Value.Day, dbt.TimeTo.Value.Hours, dbt.TimeTo.Value.Minutes, 0);
                        if (dbt.TimeFrom.Value > dbt.TimeTo.Value)
                            d2 = d2.AddDays(1);
                        discountIsActive = Order.FromDate.Value >= d1 && Order.FromDate.Value <= d2 && Order.ToDate.Value >= d1 && Order.ToDate.Value <= d2;
                        if (!discountIsActive)
                        {
                            if (dbt.TimeFrom.Value > dbt.TimeTo.Value)
                            {
                                d1 = d1.AddDays(-1);
                                d2 = d2.AddDays(-1);
                                discountIsActive = Order.FromDate.Value >= d1 && Order.FromDate.Value <= d2 && Order.ToDate.Value >= d1 && Order.ToDate.Value <= d2;
                            }
                        }
                    }
                    if (discountIsActive)
                    {
                        discountIsSet = true;
                        promoIsAllowed = dbt.PromoAllowed;
                    }
                }
                var timeText = dbt.TimeFrom.Value.Hours.ToString().PadLeft(2, '0') + ":" + dbt.TimeFrom.Value.Minutes.ToString().PadLeft(2, '0') + " - " + dbt.TimeTo.Value.Hours.ToString().PadLeft(2, '0') + ":" + dbt.TimeTo.Value.Minutes.ToString().PadLeft(2, '0');
                string discountText = "";
                // A money amount takes precedence over a percentage, and Math.Abs makes a negative
                // stored amount show and apply as positive.
                if (dbt.DiscountInMoney.HasValue)
                {
                    var dm = Math.Abs(dbt.DiscountInMoney.Value);
                    discountText = dm + " " + MFData.FuelCostItem;
                    if (discountIsActive)
                        discountByLiterByTime = dm;
                }
                else if (dbt.DiscountInPercent.HasValue)
                {
                    // The percentage applies to the fuel price. For example, a price of 50 at 10%
                    // gives 5.00 per unit.
                    var dp = Math.Round(Order.FuelType.Price * dbt.DiscountInPercent.Value / 100, 2);
                    discountText = dbt.DiscountInPercent.Value + "% (" + dp + " " + MFData.FuelCostItem + ")";
                    if (discountIsActive)
                        discountByLiterByTime = dp;
                }
                // The check mark is drawn beneath the rectangle frame in the same cell, and each
                // rule gets its own grid row i.
                var check = new Grid() { HeightRequest = 20, WidthRequest = 20, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
                check.Children.Add(new CheckedImage() { Source = discountIsActive ? "LightGrayCheck" : null, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill });
                check.Children.Add(new CheckedImage() { Source = "LightGrayRectangle", HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill });
                var horizontalLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
                horizontalLayout.Children.Add(check);
                horizontalLayout.Children.Add(new Label() { Text = timeText, HorizontalOptions = LayoutOptions.StartAndExpand, Margin = new Thickness(10, 0, 0, 0), FontSize = StaticDeviceInfo.SmallFontSize });
                horizontalLayout.Children.Add(new Label() { Text = discountText, HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = StaticDeviceInfo.SmallFontSize });
                grid.Children.Add(horizontalLayout, 0, i);
            }
            // The header is added only when rows exist. Each rule adds one row.
            if (grid.Children.Count > 0)
            {
                slTimeDiscount.Children.Add(new Label() { FontSize = StaticDeviceInfo.MediumFontSize, Text = "payment-discountbytime".Translate(), Margin = new Thickness(0, 0, 0, 10), TextColor = (Color)Application.Current.Resources["BoldGrayColor"] });
                slTimeDiscount.Children.Add(grid);
            }
            // Hides the promo section when the matched time rule disallows promos.
            PromoSL.IsVisible = promoIsAllowed;
        }

        void LbPromoCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            PromoIsValid = null;
            promoValidationLb.Text = null;
            // Caps the code at 4 characters by restoring the previous text. That assignment raises
            // TextChanged again with the shorter text, which passes this check.
            if (e.NewTextValue?.Length > 4)
            {
                lbPromoCode.Text = e.OldTextValue;
            }
        }
        async void ValidatePromoImg_Tapped(object sender, EventArgs e)
        {
            // The current promo is dropped before validating. An empty box leaves no promo, and
            // the cost is recalculated without it.
            curPromo = null;
            if (string.IsNullOrEmpty(lbPromoCode.Text))
            {
                CalculateOrderCost();
                return;
            }
            // The indicator is shown only while the lookup is awaited.
            indicator.IsVisible = true;
            await CheckPromoCode(lbPromoCode.Text);
            indicator.IsVisible = false;
        }
        async Task CheckPromoCode(string code)
        {
            App.ClearTestLog();
            // The result is a pair: Item1 holds the promo data and Item2 holds error text, which
            // is empty on success.
            var res = await MFService.GetPromoInfo(code, Order.Latitude, Order.Longitude);
            await App.ShowTestLog(Application.Current.MainPage);
            if (!string.IsNullOrEmpty(res.Item2))
            {
                promoValidationLb.Text = "dialog-error".Translate() + ": " + res.Item2;
                curPromo = null;
            }
            else
            {
                curPromo = res.Item1;
                // The typed code is stored on the returned promo object.
                curPromo.Code = code;
            }
            // Recalculates in both branches, so a rejected code leaves the cost computed without a
            // promo.
            CalculateOrderCost();
        }
        #endregion
    }
}
