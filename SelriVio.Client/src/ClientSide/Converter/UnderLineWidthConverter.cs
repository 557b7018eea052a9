/*
 * Passes a double binding value through unchanged and replaces a null or any non-double input with
 * the integer 0.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class UnderLineWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double matches here, so an int or float width falls to the 0 fallback.
            double? valueInNumbers = value as Nullable<double>;

            if (!valueInNumbers.HasValue)
            {
                return 0;
            }
            
            // A double with a value boxes as a plain double, so a width of 120.5 stays 120.5.
            return valueInNumbers;
        }

        /// <summary>
        /// не используется
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
