/*
 * Picks an arrow image from a bool binding value. True shows ArrowUp.png and false shows
 * ArrowDown.png. A null or non-bool input gives no image source.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class OrderImageArrowTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? valueBool = value as bool?;

            if (!valueBool.HasValue)
            {
                return null;
            }

            if (valueBool == true)
                return ImageSource.FromFile("ArrowUp.png");
            else
                return ImageSource.FromFile("ArrowDown.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

    }
}
