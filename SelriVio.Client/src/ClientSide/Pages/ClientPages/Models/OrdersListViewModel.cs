/*
 * Turns a list of Core orders into OrderView items and can keep only the orders whose status is
 * active. Each item gets a car image source and a time-left text computed once. The items are then
 * sorted by SerialNumber, highest first.
 */
using SelriVio.Client.ClientSide.Helper;
using SelriVio.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Pages.ClientPages.Models
{
    public class OrdersListViewModel
    {
        public ObservableCollection<OrderView> Orders { get; set; }

        public OrdersListViewModel(List<Order> _Orders, bool onlyActive = false)
        {
            Orders = new ObservableCollection<OrderView>();

            // A null list leaves Orders as an empty collection.
            if (_Orders == null)
            {
                return;
            }

            foreach (var o in _Orders)
            {
                if (onlyActive)
                {
                    // A null Status counts as inactive, so such orders are dropped when onlyActive
                    // is set.
                    if (!(o.Status?.IsActive ?? false))
                    { 
                        continue;
                    }
                }

                // SerialNumber copies the order's Number, and the final sort uses it.
                OrderView orderView = new OrderView() { SerialNumber = o.Number, Order = o, IsSelected = false };
                Orders.Add(orderView);
                if (o.Car?.Photo != null)
                {
                    orderView.CarImage = ImageSource.FromStream(() => new MemoryStream(o.Car.Photo));
                }
                else
                {
                    // Without photo bytes, the image falls back to the plain string "CarImage"
                    // rather than an ImageSource.
                    orderView.CarImage = "CarImage";
                }


                if (o.BoosterArriveTime.HasValue)
                {
                    if (o.BoosterArriveTime.Value != DateTime.MinValue)
                    {
                        // The time left is computed once against the current clock and does not
                        // update later. MinValue counts as unset and leaves TimeLeft null.
                        orderView.TimeLeft = (o.BoosterArriveTime.Value - DateTime.Now).ToReadableString();
                    }

                }
            }

            // Orders is replaced by a new collection sorted by SerialNumber in descending order,
            // so Numbers 3, 7 and 5 end up as 7, 5, 3.
            Orders = new ObservableCollection<OrderView>(Orders.OrderByDescending(x => x.SerialNumber));
        }
    }
}
