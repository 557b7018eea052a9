/*
 * Formats an OrderView's order cost with two decimals, followed directly by the order's Currency
 * text. A missing view, a missing order, a null cost and a cost of zero all give null, so a
 * zero-cost order shows no price.
 */
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;
using SelriVio.Client.ClientSide.Pages.ClientPages.Models;

namespace SelriVio.Client.ClientSide.Converter
{
    public class OrderPriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            OrderView orderView = value as OrderView;
            
            if (orderView?.Order == null)
            {
                return null;
            }

            decimal? val = orderView.Order.Cost;
            if (val == null || val == default(decimal))
            {
                return null;
            }

            // For example, a Cost of 1499.5 gives "1499.50" followed by Currency. The decimal
            // separator follows the current culture.
            return string.Format("{0:0.00}", val) + orderView.Order.Currency;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
