/*
 * SQLite entities for car brands, their models linked back to a brand by BrandId, and colors kept
 * as a name with a hex string.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace SelriVio.Core
{
    public class CarBrand : Entity
    {
        public string Name { get; set; }
        public string NameRus { get; set; }

        /// <summary>
        /// Filled only by SQLiteNetExtensions' reads and writes that include children; a plain
        /// query leaves it null.
        /// </summary>
        [OneToMany]
        public List<CarModel> Models { get; set; }
    }

    public class CarModel : Entity
    {
        [ForeignKey(typeof(CarBrand))]
        public int BrandId { get; set; }
        public string Name { get; set; }
        public string NameRus { get; set; }
    }

    public class CarColor : Entity
    {
        public string Name { get; set; }
        public string HexString { get; set; }

        [SQLite.Ignore]
        public bool Actual { get; set; }
    }
}
