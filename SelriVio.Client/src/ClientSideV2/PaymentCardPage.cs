/*
 * Runs the payment step of an order and computes the prices shown on this page. BtnPay_Clicked
 * fixes the price held in the page's cost fields onto the order and creates the order on the
 * server. For cash or later-card orders it only asks for confirmation; for organisations it skips
 * payment. Otherwise it creates a payment, first against a saved card chosen through
 * SelectPaymentCard, falling back to a redirect payment, and then routes to the success, map or
 * confirmation page. CalculateOrderCost fills totalCost and fuelByLiterCost, which BtnPay_Clicked
 * copies into the order, so it must run before payment.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelriVio.Client.YandexKassa;
using SelriVio.Core;
using SelriVio.Core.BusinessLayer.ObjectModel;
using Xamarin.Forms;

#endregion


namespace SelriVio.Client.ClientSideV2
{
    public partial class PaymentCardPage: IHelpers.GoogleAnalHelper.TrackedPage
    {
        private async void BtnPay_Clicked(object sender, EventArgs e)
        {
            // Opacity below 1 marks a payment already in progress; async void handlers can fire
            // again while an earlier click is still awaiting, so this check blocks a second run
            // until the finally block restores opacity.
            if (btnPay.Opacity < 1)
                return;

            btnPay.Opacity = 0.4;
            indicator.IsVisible = true;
            // Every success path below appends the order to this list, so it must exist first.
            if (MFData.ActiveClient.Orders == null)
                MFData.ActiveClient.Orders = new List<Order>();

            try
            {
                Order.Comment = editorComment.Text;
                string res;
                string s;

                if (!MFService.IsOrg)
                {
                    // validate promo
                    if (!PromoIsValid.HasValue)
                    {
                        // A promo code is checked here only when no validity result exists yet and
                        // the text is exactly four characters; any other length is left unchecked.
                        if (!string.IsNullOrEmpty(lbPromoCode.Text) && lbPromoCode.Text.Length == 4)
                        {
                            await CheckPromoCode(lbPromoCode.Text);
                        }
                    }

                    // block price
                    Order.Cost = totalCost;
                    if (curPromo != null)
                        Order.PromoCode = curPromo.Code;
                    Order.FuelCostByLiter = fuelByLiterCost;

                    // IsCash 1 shows the cash wording and any other positive value shows the
                    // pay-by-card-later wording; neither creates an online payment.
                    if (Order.IsCash > 0)
                    {
                        if (Order.IsCash == 1)
                            s = "payment-confirmbycashlater".Translate();
                        else
                            s = "payment-confirmbycardlater".Translate();

                        indicator.IsVisible = false;
                        var rs = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("payment-confirmtitle".Translate(), s, "dialog-yes".Translate(), "dialog-cancel".Translate());
                        // Choosing cancel skips creation and navigation, and the finally block
                        // re-enables the button.
                        if (rs)
                        {
                            // Creation runs only while ServiceId has no value; a non-empty result
                            // string is an error message shown to the user.
                            if (!Order.ServiceId.HasValue)
                            {
                                // create order
                                App.ClearTestLog();
                                res = await Task.Run(() => MFService.OrderCreate(Order));
                                await App.ShowTestLog(Xamarin.Forms.Application.Current.MainPage);
                                if (!string.IsNullOrEmpty(res))
                                {
                                    indicator.IsVisible = false;
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), res, "dialog-ok".Translate());
                                    return;
                                }
                            }
                            MFData.ActiveClient.Orders.Add(Order);
                            Views.OrderDetailInfo.Instance?.CloseView();
                            App.NavPage = new NavigationPage(new OrderPayedPage(Order), true)
                            {
                                Title = "orderpayed-title".Translate()
                            };
                            Xamarin.Forms.Application.Current.MainPage = new MainPage(App.NavPage);
                        }
                        return;
                    }

                    // create order
                    if (!Order.ServiceId.HasValue)
                    {
                        App.ClearTestLog();
                        res = await MFService.OrderCreate(Order);
                        await App.ShowTestLog(Xamarin.Forms.Application.Current.MainPage);
                        if (!string.IsNullOrEmpty(res))
                        {
                            indicator.IsVisible = false;
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), res, "dialog-ok".Translate());
                            return;
                        }
                    }

                    // Stays null when no saved card is used, which forces the redirect payment
                    // below.
                    YandexKassaResult payment = null;

                    // select card
                    var paymentCardSelect = await SelectPaymentCard();
                    // False means the user cancelled card selection; the finally block restores
                    // the button.
                    if (!paymentCardSelect.Item1)
                    {
                        return;
                    }

                    var card = paymentCardSelect.Item2;
                    // A null card comes from having no saved cards or from choosing a new card,
                    // and goes straight to the redirect payment.
                    if (card != null)
                    {
                        App.ClearTestLog();
                        payment = await YandexKassaHandler.CreatePaymentWithAncor(Order, card);
                        await App.ShowTestLog(Xamarin.Forms.Application.Current.MainPage);
                        // A failed charge to the saved card is reported but not final: the
                        // indicator comes back and the redirect payment below is tried instead.
                        if (!payment.Result || string.IsNullOrEmpty(Order.YKIdentifier))
                        {
                            indicator.IsVisible = false;
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), "payment-rebillerror".Translate(), "dialog-ok".Translate());
                            indicator.IsVisible = true;
                        }
                    }

                    // Reached with a null payment (no saved card) or a failed saved-card attempt;
                    // a successful card payment with an identifier skips this.
                    if (payment == null || !payment.Result || string.IsNullOrEmpty(Order.YKIdentifier))
                    {
                        // create payment
                        App.ClearTestLog();
                        payment = await YandexKassaHandler.CreatePaymentWithRedirect(Order);
                        await App.ShowTestLog(Xamarin.Forms.Application.Current.MainPage);
                    }
                    // The payment error, possibly empty, is recorded on the server before the
                    // result is checked, so failures are recorded too.
                    await MFService.OrderSetYKPayment(Order, payment.Error);
                    
                    if (!payment.Result || string.IsNullOrEmpty(Order.YKIdentifier))
                    {
                        indicator.IsVisible = false;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), "payment-creationerror".Translate(), "dialog-ok".Translate());
                        return;
                    }

                    // A paid order goes to the success page; the old navigation page is detached
                    // first because a new MainPage is built around a fresh one.
                    if (Order.YKPaid)
                    {
                        indicator.IsVisible = false;
                        App.ClearTestLog();
                        await App.ShowTestLog(Xamarin.Forms.Application.Current.MainPage);
                        MFData.ActiveClient.Orders.Add(Order);
                        Views.OrderDetailInfo.Instance?.CloseView();
                        App.NavPage.Parent = null;
                        App.NavPage = new NavigationPage(new OrderPayedPage(Order), true)
                        {
                            Title = "orderpayed-title".Translate()
                        };
                        Xamarin.Forms.Application.Current.MainPage = new MainPage(App.NavPage);
                    }
                    else
                    {
                        // A canceled payment shows the order's ServiceId in the message and
                        // returns to the map page, detached from its previous parent so it can be
                        // hosted by the new MainPage.
                        if (Order.YKStatus == "canceled")
                        {
                            indicator.IsVisible = false;
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("payment-confirmtitle".Translate(),
                                string.Format("payment-ykerror".Translate(), Order.ServiceId), "dialog-ok".Translate());

                            var map = App.Instance.mapPage;
                            map.Parent = null;
                            Views.OrderDetailInfo.Instance?.CloseView();
                            Xamarin.Forms.Application.Current.MainPage = new MainPage(map);
                        }
                        else
                        {
                            // With neither paid nor canceled status, the user is sent to the
                            // confirmation page only when a confirmation URL exists; otherwise
                            // nothing happens beyond the finally block.
                            if (!string.IsNullOrEmpty(Order.YKConfirmationUrl))
                            {
                                indicator.IsVisible = false;
                                Views.OrderDetailInfo.Instance?.CloseView();
                                App.NavPage.Push(new YandexKassaPaymentPage(Order));
                                App.NavPage.Title = "payment-confirmtitle".Translate();
                            }
                        }
                    }
                }
                else
                {
                    // org
                    if (!Order.ServiceId.HasValue)
                    {
                        // Organisation orders are only created and never paid here; the error path
                        // relies on the finally block to hide the indicator.
                        App.ClearTestLog();
                        res = await Task.Run(() => MFService.OrderCreate(Order));
                        await App.ShowTestLog(Xamarin.Forms.Application.Current.MainPage);
                        if (!string.IsNullOrEmpty(res))
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), res, "dialog-ok".Translate());
                            return;
                        }
                    }

                    MFData.ActiveClient.Orders.Add(Order);
                    Views.OrderDetailInfo.Instance?.CloseView();
                    App.NavPage = new NavigationPage(new OrderPayedPage(Order), true)
                    {
                        Title = "orderpayed-title".Translate()
                    };
                    Xamarin.Forms.Application.Current.MainPage = new MainPage(App.NavPage);
                }
            }
            finally
            {
                // Runs after every path, including navigation away and early returns, so the
                // button is usable again.
                indicator.IsVisible = false;
                btnPay.Opacity = 1;
            }
        }

        /// <summary>
        /// Returns (proceed, card): (true, null) means continue without a saved card, (true, card)
        /// means charge that card, and (false, null) means the user cancelled.
        /// </summary>
        public async Task<Tuple<bool, PaymentCard>> SelectPaymentCard()
        {
            // With no saved cards the picker is skipped and the caller goes on to a redirect
            // payment.
            if (MFData.ActiveClient.PaymentCards.Count == 0)
                return new Tuple<bool, PaymentCard>(true, null);

            bool done = false;
            bool selected = false;
            PaymentCard selCard = null;

            // The handlers below set captured locals; the loop at the end polls them instead of
            // awaiting a task.
            var page = new PaymentCardsPage(true);

            page.OnSelectCard += card =>
            {
                selCard = card;
                selected = true;
                done = true;
            };
            // A new card counts as a selection with no card, so the caller makes a redirect
            // payment.
            page.OnNewCard += () =>
            {
                selected = true;
                done = true;
            };
            page.OnCancel += () =>
            {
                selected = false;
                done = true;
            };
            App.NavPage.Title = "mycards-selection".Translate();
            App.NavPage.Push(page);
            // The back button is hidden so only the page's select, new-card or cancel events can
            // end the wait; if none fires, the polling loop never ends.
            App.NavPage.HideBackButton();
            // Polls every 300 ms, so a choice is seen up to 300 ms after it is made.
            while (!done)
                await Task.Delay(300);
            App.NavPage.Pop();
            App.NavPage.Title = "order-additionalparams".Translate();
            App.NavPage.ShowBackButton();
            // A further 300 ms pause after popping the picker and restoring the title, before the
            // result reaches the caller.
            await Task.Delay(300);
            return new Tuple<bool, PaymentCard>(selected, selCard);
        }

        /// <summary>
        /// Each run resets the promo discounts and builds the figures from the fuel price and
        /// service cost. The personal and time discounts, set elsewhere, are subtracted as they
        /// stand.
        /// </summary>
        private void CalculateOrderCost()
        {
            // per liter
            fuelByLiterCost = Order.FuelType.Price;

            // service
            serviceCost = Order.ServiceCost;

            // promo
            discountByLiterByPromo = 0;
            discountServiceByPromo = 0;
            string promoCondition = "";
            // The promo label is written only when a promo exists; without one it keeps its
            // previous text.
            if (curPromo != null) 
            {
                // Compares Order.Cost as it stands when this runs, not the total computed below;
                // below the minimum the label explains the threshold and both promo discounts stay
                // 0.
                if (Order.Cost < curPromo.MinOrderCost) 
                {
                    promoCondition = string.Format("payment-sumislowforpromo".Translate(), curPromo.MinOrderCost, MFData.FuelCurrency);
                }

                if (Order.Cost >= curPromo.MinOrderCost)
                {
                    switch (curPromo.DiscountKind) 
                    {
                        case PromoDiscountKind.ServiceFee:
                            promoCondition = "payment-discountfordelivery".Translate() + " ";

                            if (curPromo.DiscountType == PromoDiscountType.Percent) 
                            {
                                // Math.Abs makes a negative promo value act as a positive
                                // discount. For example, service 200 at 15% gives 30.00, capped so
                                // it never exceeds the service cost.
                                discountServiceByPromo = Math.Round(Order.ServiceCost * Math.Abs(curPromo.DiscountValue) / 100, 2);
                                if(discountServiceByPromo > Order.ServiceCost)
                                    discountServiceByPromo = Order.ServiceCost;

                                // The percent is shown truncated to an int, so a 12.5% promo reads
                                // as 12% while the discount uses 12.5.
                                promoCondition += ((int)Math.Abs(curPromo.DiscountValue)) + "% (" + discountServiceByPromo + " " + MFData.FuelCurrency +  ")";
                            }
                            else if (curPromo.DiscountType == PromoDiscountType.Value) 
                            {
                                // A fixed amount larger than the service fee is capped at the fee,
                                // making delivery free rather than negative.
                                discountServiceByPromo = Math.Abs(curPromo.DiscountValue);
                                if(discountServiceByPromo > Order.ServiceCost)
                                    discountServiceByPromo = Order.ServiceCost;

                                promoCondition += discountServiceByPromo + " " + MFData.FuelCurrency;
                            }
                            break;

                        case PromoDiscountKind.Fuel:
                            promoCondition = "payment-discountforfuel".Translate() + " ";

                            if (curPromo.DiscountType == PromoDiscountType.Percent) 
                            {
                                // Per-liter discount, for example fuel price 50 at 10% gives 5.00
                                // per liter, capped at the price.
                                discountByLiterByPromo = Math.Round((Order.FuelType.Price * Math.Abs(curPromo.DiscountValue) / 100), 2);
                                if(discountByLiterByPromo > Order.FuelType.Price)
                                    discountByLiterByPromo = Order.FuelType.Price;

                                promoCondition += ((int)Math.Abs(curPromo.DiscountValue)) + "% (" + (discountByLiterByPromo + " " + MFData.FuelCostItem) + ")";
                            }
                            else if (curPromo.DiscountType == PromoDiscountType.Value) 
                            {
                                // The label shows the whole fixed amount, but a per-liter discount
                                // exists only for a known volume; a full-tank order (Liters 0)
                                // gets no fuel discount.
                                promoCondition += Math.Abs(curPromo.DiscountValue) + " " + MFData.FuelCurrency;

                                if (Order.Liters > 0) 
                                {
                                    // Spreads the fixed amount over the liters, for example 100
                                    // off 40 liters gives 2.50 per liter, rounded to two places
                                    // and capped at the price.
                                    discountByLiterByPromo = Math.Round(Math.Abs(curPromo.DiscountValue) / Order.Liters, 2);
                                    if(discountByLiterByPromo > Order.FuelType.Price)
                                        discountByLiterByPromo = Order.FuelType.Price;

                                    promoCondition += " (" + discountByLiterByPromo + " " + MFData.FuelCostItem + ")";
                                }
                            }
                            break;
                    }

                }
                promoValidationLb.Text = promoCondition;
            }

            // All per-liter discounts are combined here and the result is floored at 0. For
            // example, 50 minus promo 5 with no other discounts gives 45.
            fuelByLiterCost = fuelByLiterCost - discountByLiterPersonal - discountByLiterByTime - discountByLiterByPromo;
            if (fuelByLiterCost < 0)
                fuelByLiterCost = 0;
            FuelByLiterFinalNameLb.Text = "payment-fuelcost".Translate();
            FuelByLiterFinalCostLb.Text = fuelByLiterCost + " " + MFData.FuelCostItem;

            LitersFinalNameLb.Text = "payment-volume".Translate();
            if (Order.Liters > 0)
                LitersFinalCostLb.Text = Order.Liters + " " + MFData.FuelVolumeItem;
            else
                LitersFinalCostLb.Text = "order-fulltank".Translate();

            // Floors the service fee at 0 after the promo discount; for example 200 minus 30 gives
            // 170.
            serviceCost = serviceCost - discountServiceByPromo;
            if (serviceCost < 0)
                serviceCost = 0;
            ServiceFinalNameLb.Text = "payment-deliverycost".Translate();
            ServiceFinalCostLb.Text = serviceCost + " " + MFData.FuelCurrency;

            if (Order.Liters > 0)
            {
                // For example, 45 per liter times 40 liters gives 1800, and with service 170 the
                // total is 1970.
                fuelTotalCost = fuelByLiterCost * Order.Liters;

                FuelFinalNameLb.Text = "payment-totalfuelcost".Translate();
                FuelFinalCostLb.Text = fuelTotalCost + " " + MFData.FuelCurrency;
                FuelFinalCostLb.IsVisible = true;

                totalCost = fuelTotalCost + serviceCost;
            }
            else
            {
                // For a full tank the total is the fuel type's FullTankCost alone; the service
                // cost and per-liter discounts are not added to it.
                totalCost = Order.FuelType.FullTankCost;

                FuelFinalNameLb.Text = "payment-totalfuelcostwillbelater".Translate();
                FuelFinalCostLb.IsVisible = false;
            }

            TotalFinalNameLb.Text = "payment-totaltopay".Translate();
            TotalFinalCostLb.Text = totalCost + " " + MFData.FuelCurrency;
        }
    }
}
