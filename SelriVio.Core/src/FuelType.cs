/*
 * Pairs the stored form of fuel types with the form of the Fuel reply. FuelType and
 * FuelTypeDiscountByTime hold typed prices, limits and times, while the BoosterApi classes keep
 * the reply's numbers as strings and its flags as ints. Quantity limits fall back to 10 and 1000
 * unless they are set, and the discount list is kept in memory only, not in the table.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace SelriVio.Core
{
    public class FuelType : Entity
    {
        public const int MIN_QUANTITY = 10;
        public const int MAX_QUANTITY = 1000;

        public string Name { get; set; }
        public int ServiceId { get; set; }
        public decimal Price { get; set; }
        public decimal ServiceFee { get; set; }
        public decimal FullTankCost { get; set; }
        public decimal MinQuantity { get; set; } = MIN_QUANTITY;
        public decimal MaxQuantity { get; set; } = MAX_QUANTITY;
        public DateTime DateActual { get; set; }

        /// <summary>
        /// Actual and DiscountByTime are not columns. The list initializer still runs when
        /// sqlite-net builds a row, so a FuelType read from the table starts with an empty list
        /// rather than null.
        /// </summary>
        [Ignore]
        public bool Actual { get; set; }

        [Ignore]
        public List<FuelTypeDiscountByTime> DiscountByTime { get; set; } = new List<FuelTypeDiscountByTime>();
    }

    public class FuelTypeDiscountByTime
    {
        public TimeSpan? TimeFrom { get; set; }
        public TimeSpan? TimeTo { get; set; }
        public decimal? DiscountInMoney { get; set; }
        public decimal? DiscountInPercent { get; set; }
        public bool PromoAllowed { get; set; }
        public bool ConsiderTime { get; set; }
    }

    /// <summary>
    /// One row of the Fuel reply.
    /// </summary>
    public class BoosterApiFuel
    {
        public string FuelName { get; set; }
        public int? FuelType { get; set; }
        public string FuelCost { get; set; }
        public string Dostavka { get; set; }
        public string FULLTANK { get; set; }
        public string minQuantity { get; set; }
        public string maxQuantity { get; set; }
        public List<BoosterApiFuelDiscountByTime> DiscountByTime { get; set; }
    }

    public class BoosterApiFuelDiscountByTime
    {
        public string TimeFrom { get; set; }
        public string TimeTo { get; set; }
        public decimal? DiscountInMoney { get; set; }
        public decimal? DiscountInPercent { get; set; }
        public int PromoAllowed { get; set; }
        public int ConsiderTime { get; set; }
    }
}
