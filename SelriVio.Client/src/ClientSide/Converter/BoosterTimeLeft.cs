/*
 * Builds a translated countdown label from an OrderView's order. The label shows the time until
 * the booster arrives, measured against the local clock when the binding converts, and the
 * TimeSpan extension in DateHelper renders it as text. A missing view, a missing order or an unset
 * arrival time all yield an empty string.
 */
using SelriVio.Client.ClientSide.Helper;
using SelriVio.Client.ClientSide.Pages.ClientPages.Models;
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class BoosterTimeLeft : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            OrderView orderView = value as OrderView;

            if (orderView?.Order == null)
            {
                return "";
            }

            // DateTime.MinValue is treated like no value, so a default arrival time shows nothing.
            if (!orderView.Order.BoosterArriveTime.HasValue || orderView.Order.BoosterArriveTime.Value == DateTime.MinValue)
            {
                return "";
            }

            // A past arrival gives a negative span, which ToReadableString turns into its
            // less-than-a-minute text.
            TimeSpan timeLeft = orderView.Order.BoosterArriveTime.Value - DateTime.Now;

            return "order-time-left".Translate() + ": " + timeLeft.ToReadableString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
