/*
 * Formats a decimal liter amount for an order. The value -1 means a full tank and shows the
 * translated text; any other value shows two decimals followed by MFData.FuelVolumeItem.
 */
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class OrderLitersConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed decimal matches here, so an int or double value returns null.
            decimal? val = value as decimal?;

            if (!val.HasValue)
            {
                return null;
            }

            if (val == -1)
            {
                return "order-fulltank".Translate(); 
            }

            // For example, 12.5 becomes "12.50" before the unit. The format uses the current
            // culture, so the decimal separator may be a comma.
            return string.Format("{0:0.00}", val) + MFData.FuelVolumeItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
