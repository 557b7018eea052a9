/*
 * Negates a bool binding value, one way only. A null or non-bool input passes through as null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? val = value as bool?;

            if (!val.HasValue)
            {
                return null;
            }

            // Negating a bool? that has a value gives a bool? that boxes as a plain bool.
            return !val;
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
