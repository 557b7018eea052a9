/*
 * Fills StackLayouts with rows built from MFData.ActiveClient's data. SetCarsList adds one
 * horizontal row per car, showing its model name and plate. SetOrdersList adds rows for at most
 * the first three orders, showing date, fuel, amount and car plate. One-unit-high gray BoxViews
 * separate the rows, with none after the last. Both methods append to the existing children, so
 * calling one twice on the same layout duplicates its rows.
 */
using SelriVio.Core;
using Xamarin.Forms;
using System.Linq;

namespace SelriVio.Client.ClientSide.Helper
{
    public class StackLayoutListHelper
    {
        public static void SetCarsList(StackLayout CarsListLayout)
        {
            // Only Cars is null-checked, so ActiveClient itself must already be set.
            if (MFData.ActiveClient.Cars == null)
            {
                return;
            }

            for (int i = 0; i < MFData.ActiveClient.Cars.Count; i++)
            {
                StackLayout nextStackCar = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

                nextStackCar.Children.Add(new Label()
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontSize = 15,
                    Text = MFData.ActiveClient.Cars[i].ModelFullName
                });

                nextStackCar.Children.Add(new Label()
                {
                    Text = MFData.ActiveClient.Cars[i].Number,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontSize = 15
                });

                CarsListLayout.Children.Add(nextStackCar);


                // Separators go only between rows; for three cars the layout gets car, line, car,
                // line, car.
                if (i != MFData.ActiveClient.Cars.Count - 1)
                {
                    CarsListLayout.Children.Add(new BoxView()
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Gray,
                        Margin = new Thickness(0, 0, 0, 0)
                    });
                }

            }
        }

        public static void SetOrdersList(StackLayout OrdersListLayout)
        {
            // Only Orders is null-checked, so ActiveClient itself must already be set.
            if (MFData.ActiveClient.Orders == null)
            {
                return;
            }
            
            // ToList takes a list once so it can be indexed. Orders are shown in the collection's
            // own order, with no sorting.
            var orders = MFData.ActiveClient.Orders.ToList();

            int size = 0;
            // The row count is capped at three, so five orders give a size of 3 and two orders
            // give a size of 2.
            if (orders.Count <= 3)
            {
                size = orders.Count;
            }
            else
            {
                size = 3;
            };

            for (int i = 0; i < size; i++)
            {
                StackLayout nextStackOrder = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

                nextStackOrder.Children.Add(new Label { Text = orders[i].OrderDate.ToString("dd.MM.yyyy"), FontSize = 13 });

                nextStackOrder.Children.Add(new Label { Text = orders[i]?.FuelType.Name, FontSize = 13 });

                // A positive Liters shows the amount with the fixed suffix " л", so 40 gives "40
                // л". Zero or a negative value such as -1 shows the fixed text "Полный бак".
                string liters = orders[i]?.Liters > 0 ? orders[i]?.Liters + " л" : "Полный бак";
                nextStackOrder.Children.Add(new Label { Text = liters, FontSize = 13 });

                nextStackOrder.Children.Add(new Label { Text = orders[i].Car?.Number, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = 13 });

                OrdersListLayout.Children.Add(nextStackOrder);

                // No separator follows the last shown row.
                if (i != size - 1)
                {
                    OrdersListLayout.Children.Add(new BoxView()
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Gray,
                        Margin = new Thickness(0, 0, 0, 0)
                    });
                }

            }
        }
    }
}
