/*
 * Client entity saved through SQLite. SQLiteNetExtensions cascades the accepted Oferta, the Cars
 * and the Orders. ActiveCar caches the chosen car and writes its id to Common.Settings.AppState,
 * so the choice lasts between sessions. Payment cards are kept as JSON in PaymentCardsInfo and
 * read into a cached list. Change that list, then call SavePaymentCards to write it back. AddCar
 * and AddOrder merge incoming items into the existing lists, so re-adding a car or order does not
 * create a duplicate.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using static SelriVio.Core.Common.Settings;
using SelriVio.Core.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Settings;

namespace SelriVio.Core
{
    public class Client : Entity
    {
        public long ServiceID { get; set; }
        public long PhoneNumber { get; set; }
        public string CarNumber { get; set; }

        public string AppLang { get; set; }

        [Ignore]
        public string FullPhoneNumber => PhoneHelper.FullPhoneNumber(PhoneNumber);

        [Ignore]
        public string ServicePhoneNumber => PhoneHelper.ServicePhoneNumber(PhoneNumber);

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        [Ignore]
        public string Email { get; set; }

        [Ignore]
        public bool IsOrg { get; set; }

        [Ignore]
        public string OrgName { get; set; }

        [Ignore]
        public string OrgContactName { get; set; }


        [Ignore]
        public string FIO => LastName + " " + FirstName + " " + MiddleName;

        public byte[] Photo { get; set; }
        public string Pass { get; set; }
        public bool AllowMessages { get; set; }
        public bool FullTankBlock { get; set; }

        [Ignore]
        public int Discount { get; set; }
        public bool SendMessageBefore15Min { get; set; }
        public bool CallBefore10Min { get; set; }
        
        [ForeignKey(typeof(Oferta))]
        public int OfertaAcceptedId { get; set; }

        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public Oferta OfertaAccepted { get; set; }

        public DateTime LastAuthDate { get; set; }

        /// <summary>
        /// A public field rather than a property, starting at DateTime.MinValue.
        /// </summary>
        public DateTime LogInDate = DateTime.MinValue;

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Car> Cars { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Order> Orders { get; set; }

        public string PaymentCardsInfo { get; set; }

        /// <summary>
        /// Once _activeCar is set, the getter returns it without looking at Cars or AppState again.
        /// </summary>
        Car _activeCar;
        [Ignore]
        public Car ActiveCar
        {
            get
            {
                // A cached car is returned even if it has since been removed from Cars.
                if (_activeCar != null)
                    return _activeCar;

                if (Cars != null && Cars.Count > 0)
                {
                    // A stored id of 0 means no saved choice. With car ids [5, 7] and a stored 7,
                    // car 7 is picked. A stored 9 matches nothing, so the code falls back to
                    // Cars[0]. If Cars is empty, the getter returns null and AppState is not
                    // changed.
                    if (Common.Settings.AppState.ClientActiveCarId > 0)
                        _activeCar = Cars.FirstOrDefault(x => x.Id == Common.Settings.AppState.ClientActiveCarId);

                    if (_activeCar == null)
                        _activeCar = Cars[0];
                }

                return _activeCar;
            }
            set
            {
                // Assigning the same reference does nothing, so AppState is not saved again.
                if (value == _activeCar)
                    return;

                // A car not in Cars is ignored without any error. A non-null value needs Cars to
                // be non-null, because Contains is called on it.
                if (value != null && !Cars.Contains(value))
                    return;

                _activeCar = value;

                // Reads value.Id.Value, so the car must already have an Id. Null stores 0, which
                // the getter treats as no choice.
                Common.Settings.AppState.ClientActiveCarId = value == null ? 0 : value.Id.Value;
                // Saves at once, so each change of car is written to the settings.
                Common.Settings.AppState.Save();
            }
        }

        public void SortOrders()
        {
            if (Orders == null || Orders.Count == 0)
                return;
            // Orders are sorted by StatusId, lowest first. Within one status, the latest OrderDate
            // comes first because the date comparison is negated. List.Sort is not stable, so
            // orders equal on both keys may change places.
            Orders.Sort((x, y) =>
            {
                int result = x.StatusId.CompareTo(y.StatusId);
                if (result != 0)
                    return result;
                return x.OrderDate.CompareTo(y.OrderDate) * -1;
            });
        }

        public void CheckCarKinds()
        {
            if (Cars == null || Cars.Count == 0)
                return;
            foreach (Car car in Cars)
            {
                // Resets through SetCarKind(null) any car whose kind is missing or negative.
                if (!car.CarKind.HasValue || car.CarKind < 0)
                    car.SetCarKind(null);

            }
        }

        public int GetNextOrderNumber()
        {
            // Returns the highest Number plus 1, or 1 when there are no orders. Numbers 3, 7 and 5
            // give 8. If every Number is 0 or less, the result stays 1.
            int num = 1;
            if (Orders?.Count > 0)
            {
                foreach (var o in Orders)
                {
                    if (o.Number >= num)
                        num = o.Number + 1;
                }
            }
            return num;
        }

        public void AddCar(Car car)
        {
            // && binds tighter than ||. A car is skipped when it is null or when both its Number
            // and its CarName are empty.
            if (car == null || string.IsNullOrEmpty(car.Number) && string.IsNullOrEmpty(car.CarName))
                return;

            if (Cars == null)
                Cars = new List<Car>();

            // Matches a saved car with an equal Number (two null Numbers also match) or with the
            // same non-empty CarName.
            Car savedCar = Cars.Where(x => x.Number == car.Number || !string.IsNullOrEmpty(car.CarName) && x.CarName == car.CarName).FirstOrDefault();

            if (savedCar != null)
            {
                // Fills only the null fields of the saved car, so existing values are never
                // overwritten. The incoming car object is not added.
                if (savedCar.Number == null)
                    savedCar.Number = car.Number;

                if (savedCar.Color == null)
                    savedCar.Color = car.Color;

                if (savedCar.Model == null)
                    savedCar.Model = car.Model;

                if (savedCar.FuelType == null)
                    savedCar.FuelType = car.FuelType;

                if (savedCar.CarName == null)
                    savedCar.CarName = car.CarName;
            }
            else
                Cars.Add(car);
        }

        public void AddOrder(Order order)
        {
            // Orders with no ServiceId or a ServiceId of 0 are dropped, because merging matches on
            // it.
            if (order == null || !order.ServiceId.HasValue || order.ServiceId.Value == 0)
                return;

            if (Orders == null)
                Orders = new List<Order>();

            Order savedOrder = Orders.Where(x => x.ServiceId == order.ServiceId).FirstOrDefault();

            if (savedOrder != null)
            {
                // Copies the incoming values over the saved order, Number included. Fields not
                // listed here keep their saved values, such as PayedSum, the payment fields, and
                // the StatusId that SortOrders uses. The incoming object itself is not kept.
                savedOrder.AdditionalInfo = order.AdditionalInfo;
                savedOrder.Address = order.Address;
                savedOrder.Car = order.Car;
                savedOrder.Booster = order.Booster;
                savedOrder.Cost = order.Cost;
                savedOrder.DeliveryDate = order.DeliveryDate;
                savedOrder.FromDate = order.FromDate;
                savedOrder.FuelType = order.FuelType;
                savedOrder.Liters = order.Liters;
                savedOrder.Latitude = order.Latitude;
                savedOrder.Longitude = order.Longitude;
                savedOrder.Number = order.Number;
                savedOrder.OrderDate = order.OrderDate;
                savedOrder.Status = order.Status;
                savedOrder.ToDate = order.ToDate;
            }
            else
            {
                // A new order's own Number is replaced with the next free number.
                order.Number = GetNextOrderNumber();
                Orders.Add(order);
            }
        }

        /// <summary>
        /// Null until PaymentCards is first read. It is not refreshed if PaymentCardsInfo changes
        /// afterwards.
        /// </summary>
        List<PaymentCard> _paymentCards = null;

        [Ignore]
        public List<PaymentCard> PaymentCards
        {
            get
            {
                if (_paymentCards != null)
                    return _paymentCards;

                try
                {
                   // Any deserialization failure, including null PaymentCardsInfo, gives an empty
                   // list. JSON text "null" yields null, and the next read tries again.
                   _paymentCards = JsonConvert.DeserializeObject<List<PaymentCard>>(PaymentCardsInfo);
                }
                catch
                {
                    _paymentCards = new List<PaymentCard>();
                }

                return _paymentCards;
            }
        }

        public void SavePaymentCards()
        {
            // Reading PaymentCards here loads the list first if needed. The string is then stored
            // through MFData.SaveAppData.
            PaymentCardsInfo = JsonConvert.SerializeObject(PaymentCards);
            MFData.SaveAppData();
        }
    }
}
