/*
 * Handlers for the call and cancel buttons on the order detail popup. The call button checks the
 * order's phone number and dials it. The cancel button refuses orders in status 5, asks for
 * confirmation, sends the rejection through MFService and, on success, refreshes OrdersView and
 * closes this popup.
 */
using SelriVio.Client.ClientSide;
using SelriVio.Core;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2.Popups
{
    public partial class OrderDetailInfoPopup
    {
        private async void BtnCallToBooster_Tapped(object sender, EventArgs e)
        {
            // The phone stored on the order wins; otherwise the booster's number is used as text,
            // and it is null when there is no booster.
            var phNr = OrderView.Order.BoosterPhone ?? OrderView.Order.Booster?.PhoneNumber.ToString();
            // Null, empty or shorter-than-11-character numbers are all treated as missing.
            if (string.IsNullOrEmpty(phNr) || phNr.Length < 11)
            {
                await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), "order-emptyphonenumber".Translate(),
                    "dialog-ok".Translate());
                return;
            }
            // A leading 7 is swapped for 8 before dialing, e.g. 7xxxxxxxxxx becomes 8xxxxxxxxxx.
            if (phNr[0] == '7')
                phNr = "8" + phNr.Substring(1);
            Device.OpenUri(new Uri("tel:" + phNr));
        }

        private async void BtnCancel_Tapped(object sender, EventArgs e)
        {
            if (OrderView.Order != null && OrderView.Order.Status?.Id == 5)
            {
                await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), "order-cantcancelorder".Translate(),
                    "dialog-ok".Translate());
                return;
            }
            var result = await DisplayAlert("", "order-cancelconfirmation".Translate(), "dialog-yes".Translate(),
                "dialog-no".Translate());
            if (result)
            {
                OrderView.Order.RejectReason = "order-cancelling".Translate();
                // Clearing the log before the call and showing it after means the log covers only
                // this reject request.
                App.ClearTestLog();
                var ret = await MFService.OrderReject(OrderView.Order);
                await App.ShowTestLog(Application.Current.MainPage);
                // A non-empty string is an error message, and the popup stays open; null or empty
                // means success.
                if (!string.IsNullOrEmpty(ret))
                    await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), ret, "dialog-ok".Translate());
                else
                {
                    OrdersView.UpdateInfo();
                    await Navigation.PopPopupAsync(true);
                }
            }
        }
    }
}
