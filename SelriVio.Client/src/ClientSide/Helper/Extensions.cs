/*
 * Provides shallow copies of a Car and of a car list, plus a tap handler that flashes a view gray.
 */
using SelriVio.Core;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Helper
{
    public static class Extensions
    {
        public static Car Clone(this Car Instance)
        {
            // Only these six properties are copied. Photo's byte array is shared with the source
            // car, not duplicated.
            return new Car()
            {
                Number = Instance.Number,
                Id = Instance.Id,
                Color = Instance.Color,
                Model = Instance.Model,
                FuelType = Instance.FuelType,
                Photo = Instance.Photo
            };
        }

        /// <summary>
        /// Each car in the list is cloned in order, and a null list is not handled.
        /// </summary>
        public static List<Car> GetCarList(this List<Car> Cars)
        {
            List<Car> copies = new List<Car>();
            foreach(var car in Cars)
            {
                copies.Add(car.Clone());
            }
            return copies;
        }

        /// <summary>
        /// The method is async void so it can serve as an event handler. The original color is
        /// captured first and restored after the 100 ms delay.
        /// </summary>
        public static async void GrayOnControlTapped(object sender, System.EventArgs args)
        {
            Xamarin.Forms.View senderView = sender as Xamarin.Forms.View;
            Color previousBackground = senderView.BackgroundColor;
            senderView.BackgroundColor = Color.FromHex("#C6C6C6");
            await Task.Delay(100);
            senderView.BackgroundColor = previousBackground;
        }
    }
}
