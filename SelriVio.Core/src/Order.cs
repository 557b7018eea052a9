/*
 * Order entity. Its integer foreign keys point at Client, Car, CreditCard, Booster, OrderStatus
 * and FuelType. Those navigation properties cascade reads only, so writing an order does not write
 * them. PayOnlineLogList cascades every operation. Many fields are marked Ignore and live only in
 * memory: price parts, payment flow values, booster tracking and row colour. Client.AddOrder
 * copies a fixed subset of these fields when it merges, and Client.SortOrders orders them by
 * StatusId and OrderDate.
 */
using Xamarin.Forms;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace SelriVio.Core
{
    public class Order : Entity
    {
        public int Number { get; set; }
        /// <summary>
        /// A public field, unlike the properties around it, and Client.AddOrder does not copy it
        /// when merging.
        /// </summary>
        public decimal PayedSum;

        /// <summary>
        /// These key columns are what the extension library uses to load the related objects below.
        /// </summary>
        [ForeignKey(typeof(Client))]
        public int ClientId { get; set; }
        [ForeignKey(typeof(Car))]
        public int CarId { get; set; }
        [ForeignKey(typeof(CreditCard))]
        public int CreditCardId { get; set; }
        [ForeignKey(typeof(Booster))]
        public int BoosterId { get; set; }
        [ForeignKey(typeof(OrderStatus))]
        public int StatusId { get; set; }
        [ForeignKey(typeof(FuelType))]
        public int FuelTypeId { get; set; }
        /// <summary>
        /// CascadeRead loads the related object when the order is read with its children. Inserts
        /// and updates of the order do not write it.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public Client Client { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public Car Car { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public CreditCard CreditCard { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public Booster Booster { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public OrderStatus Status { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public FuelType FuelType { get; set; }

        [Ignore]
        public decimal MaxLitersForFullTank { get; set; }

        public decimal Liters { get; set; }
        public decimal Cost { get; set; }
        [Ignore]
        public decimal FuelCost { get; set; }
        [Ignore]
        public decimal ServiceCost { get; set; }
        [Ignore]
        public string Currency { get; set; }
        [Ignore]
        public string VolumeItem { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public DateTime? TimeToAllowRepeatCall { get; set; }
        [Ignore]
        public short IsCash { get; set; }
        [Ignore]
        public string PaymentTypeName
        {
            get
            {
                // Only 0, 1 and 2 map to translated labels. Any other value gives an empty string.
                switch (IsCash)
                {
                    case 0: return "payment-typecashless".Translate();
                    case 1: return "payment-typecash".Translate();
                    case 2: return "payment-typecashlessspot".Translate();
                    default: return "";
                }
            }
        }
        [Ignore]
        public string PromoCode { get; set; }

        [Ignore]
        public decimal LitersForFullTank { get; set; }

        [Ignore]
        public decimal FuelCostByLiter { get; set; }

        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Starts at zero rather than an unset value.
        /// </summary>
        [Ignore]
        public TimeSpan TimeFromStartPoint { get; set; } = TimeSpan.Zero;


        [Ignore]
        public TimeSpan TimeToFromPrev { get; set; }

        public string Address { get; set; }
        public string AdditionalInfo { get; set; }
        public string RejectReason { get; set; }
        public string Comment { get; set; }
        public double Latitude{ get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Client.AddOrder matches and merges orders on this value and drops orders where it is
        /// null or 0.
        /// </summary>
        public long? ServiceId { get; set; }
        public int? ExecuteId { get; set; }

        public string PaymentURL { get; set; }
        public long? POTID { get; set; }
        public string POTStatus { get; set; }
        public string POTPareq { get; set; }
        public string POTPD { get; set; }
        public string POTAscUrl { get; set; }
        public string POTPares { get; set; }
        public string POTRebillAnchor { get; set; }
        [Ignore]
        public string POTTermUrl { get; set; }
        [Ignore]
        public string TDSUrl { get; set; }

        [Ignore]
        public bool Checked { get; set; }

        [Ignore]
        public bool CallMeNow { get; set; }

        [Ignore]
        public bool CallBefore10Min { get; set; }

        [Ignore]
        public bool MessageBefore15Min { get; set; }
        [Ignore]
        public string BoosterFio { get; set; }
        [Ignore]
        public string BoosterPhone { get; set; }
        [Ignore]
        public double BoosterLattitude { get; set; }
        [Ignore]
        public double BoosterLongitude { get; set; }
        [Ignore]
        public DateTime? BoosterArriveTime { get; set; }

        /// <summary>
        /// Stored in the database. It stays Guid.Empty until it is assigned.
        /// </summary>
        public Guid YKIdempotenceKey { get; set; }

        public string YKIdentifier { get; set; }

        [Ignore]
        public string YKConfirmationUrl { get; set; }

        [Ignore]
        public string YKStatus { get; set; }

        [Ignore]
        public bool YKPaid { get; set; }

        [Ignore]
        public PaymentCard YKPaymentCard { get; set; }

        [Ignore]
        public string YKErrorMessage { get; set; }

        /// <summary>
        /// A Xamarin.Forms Color kept only in memory, for list display.
        /// </summary>
        [Ignore]
        public Color BackgroundRowColor { get; set; }

        /// <summary>
        /// Unlike the navigation properties above, these logs cascade every operation, so they are
        /// written along with the order.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public System.Collections.Generic.List<PayOnlineLog> PayOnlineLogList { get; set; }
    }
}
