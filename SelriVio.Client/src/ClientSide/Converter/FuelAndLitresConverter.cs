/*
 * Builds a one-line fuel summary from an OrderView. It shows the fuel type name followed by either
 * the translated full-tank text or the liter amount with the order's volume unit. A null view or
 * order yields null.
 */
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;
using SelriVio.Client.ClientSide.Pages.ClientPages.Models;

namespace SelriVio.Client.ClientSide.Converter
{
    public class FuelAndLitresConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            OrderView orderView = value as OrderView;

            if (orderView?.Order == null)
            {
                return null;
            }

            // Liters equal to -1 marks a full-tank order.
            if (orderView.Order.Liters == -1)
            {
                return orderView.Order?.FuelType?.Name + ", " + "order-fulltank".Translate();
            }
            // VolumeItem is appended straight after the amount with no space, and a null FuelType
            // leaves the name part empty.
            return orderView.Order?.FuelType?.Name + ", " + orderView.Order?.Liters + orderView.Order?.VolumeItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
