/*
 * Prefixes an int binding value with the № sign, so 57 becomes "№57". A null or any non-int value,
 * including a long or a string, returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class OrderNumberV2Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? val = value as Nullable<int>;

            if (!val.HasValue)
            {
                return null;
            }


            return "№" + val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
