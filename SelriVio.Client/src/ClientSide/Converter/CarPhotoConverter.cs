/*
 * Maps a Car binding value to an image: its Photo bytes when present, otherwise the bundled
 * CarImage.png. The fallback also covers a null or non-Car value.
 */
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Converter
{
    public class CarPhotoConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Car car = value as Car;

            if (car?.Photo == null)
            {
                return ImageSource.FromFile("CarImage.png");
            }
            // The image source runs this factory when it loads, creating a fresh MemoryStream over
            // car.Photo each time.
            return ImageSource.FromStream(() => new System.IO.MemoryStream(car.Photo));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
