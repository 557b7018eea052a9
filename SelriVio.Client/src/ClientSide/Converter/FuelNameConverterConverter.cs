/*
 * Returns the Name of a Core FuelType binding value. A null or non-FuelType value returns the
 * boxed integer 0 instead of a string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class FuelNameConverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SelriVio.Core.FuelType fuelType = value as SelriVio.Core.FuelType;

            if (fuelType == null)
            {
                // Targets that expect a string receive an int from this branch, unlike the Name
                // branch below.
                return 0;
            }

            return fuelType.Name;
            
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
