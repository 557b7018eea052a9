/*
 * Describes delivery zones as drawable polygons. Each DeliveryArea carries stroke and fill
 * styling, an optional price and its coordinates as one space-separated string, and
 * DeliveryAreaData lists them.
 */
using System.Collections.Generic;

namespace SelriVio.Core.BusinessLayer.ObjectModel
{
    public class DeliveryArea
    {
        // Формат цвета в CSS-формате: "#1155ff".
        public string StrokeColor { get; set; }
        /// <summary>
        /// Nullable, so an absent value stays null rather than zero.
        /// </summary>
        public float? StrokeWidth { get; set; }
        public string FillColor { get; set; }
        public double? Opacity { get; set; }
        public double? DeliveryPrice { get; set; }
        // Координаты через пробел.
        public string Coords { get; set; }
    }

    public class DeliveryAreaData
    {
        public List<DeliveryArea> Polygons { get; set; }
    }
}
