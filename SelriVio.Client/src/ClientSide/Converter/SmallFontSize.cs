/*
 * Chooses a small font size from the main page's current width and ignores the bound value: 11 at
 * widths of 360 or less, otherwise 14.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class SmallFontSize : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Application.Current.MainPage.Width <= 360)
            {
                return 11;
            }

            return 14;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
