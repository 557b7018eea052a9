/*
 * Turns a bool binding value into a font attribute: true gives bold and false gives none. A null
 * or non-bool value returns the integer 0, not a FontAttributes value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class BoolToBoldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool ? _value = value as bool?;

            if (!_value.HasValue)
            {
                // The fallback is a boxed int, so callers receive a value of a different type than
                // in the other two branches.
                return 0;
            }

            if (_value == true)
            {
                return FontAttributes.Bold;
            }

            return FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
