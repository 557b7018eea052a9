/*
 * Formats an OrderView's order time window as "dd.MM HH:mm - dd.MM HH:mm". A missing view or order
 * gives an empty string.
 */
using SelriVio.Client.ClientSide.Pages.ClientPages.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class OrderFromToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            OrderView orderView = value as OrderView;

            if (orderView?.Order == null)
            {
                return "";
            }

            // Both FromDate and ToDate are read through .Value, so each must have a value at this
            // point. For example, day 5 of month 6 at 14:30 prints as "05.06 14:30".
            return orderView.Order.FromDate.Value.ToString("dd.MM HH:mm") + " - " + orderView.Order.ToDate.Value.ToString("dd.MM HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
