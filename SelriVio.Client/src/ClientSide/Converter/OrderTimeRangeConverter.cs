/*
 * Renders an Order's time window on up to two lines: "c " before the start and "по " before the
 * end, each date formatted as dd.MM.yy HH:mm. A null or non-Order value gives null. With neither
 * date set, the result is an empty string.
 */
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class OrderTimeRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Order order = value as Order;

            if (order == null)
            {
                return null;
            }

            string result = "";

            if (order.FromDate.HasValue)
            {
                result += "c " + order.FromDate.Value.ToString("dd.MM.yy HH:mm");
            }

            // The newline is added only when both dates exist, so a single date sits on one line
            // with no leading or trailing break.
            if (order.ToDate.HasValue)
            {
                if (order.FromDate.HasValue)
                {
                    result += "\n";
                }
            }

            if (order.ToDate.HasValue)
            {
                result += "по " + order.ToDate.Value.ToString("dd.MM.yy HH:mm");
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
