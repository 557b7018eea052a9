/*
 * Shows a Car binding value as its ModelFullName text. A null or non-Car value gives null.
 */
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class OrderCarConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Car car = value as Car;

            if (car == null)
            {
                return null;
            }

            return car.ModelFullName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
