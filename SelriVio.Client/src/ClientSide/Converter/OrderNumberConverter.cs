/*
 * Builds a caption from any non-null binding value using its ToString, such as the translated
 * order-caption text followed by " №57.". A null value gives null.
 */
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class OrderNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            return "order-caption".Translate() + " №" + value?.ToString() + ".";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
