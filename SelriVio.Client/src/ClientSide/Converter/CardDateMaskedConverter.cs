/*
 * Formats a DateTime as the card expiry mask MM/YY. A null or non-DateTime value returns the
 * integer 0.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class CardDateMaskedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? _date = value as DateTime?;

            if (!_date.HasValue)
            {
                return 0;
            }

            // The month is zero-padded to two digits and the year is cut to its last two. For
            // Month 3 and Year 2031, "3" pads to "03" and "2031".Substring(2, 2) gives "31", so
            // the result is "03/31".
            return _date.Value.Month.ToString().PadLeft(2, '0') + "/" + _date.Value.Year.ToString().Substring(2, 2);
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
