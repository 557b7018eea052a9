using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Linq;

namespace SelriVio.Core
{
    /// <summary>
    /// Client's vehicle. CarKind is the index of the kind picker: 0 auto, 1 moto, 2 boat.
    /// </summary>
    public class Car : Entity
    {
        public const string CAR_KIND_AUTO = "Автомобиль";
        public const string CAR_KIND_MOTO = "Мотоцикл";
        public const string CAR_KIND_BOAT = "Лодка";

        [ForeignKey(typeof(Client))]
        public int ClientId { get; set; }

        public string Number { get; set; }
        public string CarName { get; set; }
        public byte[] Photo { get; set; }
        public int? CarKind { get; set; }
        public int? TankVolume { get; set; }

        [ForeignKey(typeof(CarColor))]
        public int ColorId { get; set; }
        [ManyToOne]
        public CarColor Color { get; set; }

        [ForeignKey(typeof(CarModel))]
        public int ModelId { get; set; }
        [ManyToOne]
        public CarModel Model { get; set; }

        [ForeignKey(typeof(FuelType))]
        public int FuelTypeId { get; set; }
        [ManyToOne]
        public FuelType FuelType { get; set; }

        [Ignore]
        public string CarColorHex { get; set; }

        [Ignore]
        public Xamarin.Forms.Color CarColor { get; set; }

        /// <summary>
        /// Brand and model, as MFData.GetCarModel parses it back.
        /// </summary>
        public string ModelFullName => Model == null ? null : (MFData.CarBrands?.FirstOrDefault(x => x.Id == Model.BrandId)?.Name + " " + Model.Name).Trim();

        public string CarNameOrModelName => string.IsNullOrEmpty(CarName) ? ModelFullName : CarName;

        /// <summary>
        /// The service counts kinds from 1 (OrderCreate sends CarKind + 1); 0 or none is no kind.
        /// </summary>
        public void SetCarKind(int? serviceKind)
        {
            CarKind = serviceKind > 0 ? serviceKind - 1 : null;
        }
    }
}
