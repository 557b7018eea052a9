/*
 * Builds booster pins for the map and refreshes fuel, payment-type and shop data once the car has
 * moved. AddBoosterPin rebuilds Map.CustomPins from the active client's orders first and then from
 * MFData.AllBoosters, skipping any booster already pinned at the same point. The two update
 * methods compare LastAreasGeolocation with CarLocation and start background loads without
 * awaiting them. LoadAreasData changes the card icon on the main thread.
 */
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.IHelpers;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Label = Xamarin.Forms.Label;

namespace SelriVio.Client.ClientSideV2
{
    public partial class MapPage : TrackedPage
    {
        static MapPage()
        {
        }

        void AddBoosterPin()
        {
            // Clearing first means each call rebuilds the pin set rather than adding to it.
            Map.CustomPins.Clear();

            try
            {
                // A null Orders list yields no iterations, and ToList iterates over a snapshot.
                foreach (Order o in MFData.ActiveClient.Orders?.ToList() ?? Enumerable.Empty<Order>())
                {
                    // Only strictly positive coordinates produce a pin, so a zero coordinate
                    // counts as having no location.
                    if (o.BoosterLattitude > 0 && o.BoosterLongitude > 0)
                    {
                        Map.CustomPins.Add(new CustomPin(CustomPinType.Booster, new GeoLocation(o.BoosterLattitude, o.BoosterLongitude), !string.IsNullOrEmpty(o.BoosterFio) ? o.BoosterFio : "map-booster".Translate(), o.BoosterPhone));
                    }
                }

                if (MFData.AllBoosters?.Count > 0)
                {
                    foreach (Booster booster in MFData.AllBoosters.ToList())
                    {
                        if (booster.Location?.Latitude > 0 && booster.Location?.Longitude > 0)
                        {
                            // Exact coordinate equality: an order pin at (55.75, 37.61) suppresses
                            // a booster reported at exactly that point.
                            if (Map.CustomPins.FirstOrDefault(x => x.Location.Latitude == booster.Location?.Latitude && x.Location.Longitude == booster.Location?.Longitude) == null)
                            {
                                // The pin's phone falls back to the car number when
                                // ServicePhoneNumber is empty.
                                Map.CustomPins.Add(new CustomPin(CustomPinType.Booster, new GeoLocation(booster.Location.Latitude, booster.Location.Longitude), (!string.IsNullOrEmpty(booster.FIO)) ? booster.FIO : "map-booster".Translate(), !string.IsNullOrEmpty(booster.ServicePhoneNumber) ? booster.ServicePhoneNumber : booster.CarNumber));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        async Task LoadAreasData()
        {
            // A missing car location is sent as 0, 0.
            await MFService.RefreshFuelList(CarLocation?.Latitude ?? 0, CarLocation?.Longitude ?? 0);

            string payment = await MFService.GetPaymentTypes();

            Device.BeginInvokeOnMainThread(() =>
            {
                // The card icon is hidden only when the payment string is empty and PaymentTypes
                // contains 0.
                if (string.IsNullOrEmpty(payment) && MFData.PaymentTypes.Contains(0))
                {
                    imgCard.IsVisible = false;
                }
                else
                {
                    imgCard.IsVisible = true;
                }
            });
        }

        async void UpdatePaymentRestriction()
        {
            try
            {
                // A move over 0.0001 degrees on either axis triggers a reload, e.g. 55.7500 to
                // 55.7502. The task is not awaited, so this catch sees only failures of the
                // comparison itself.
                if (Math.Abs(LastAreasGeolocation.Latitude - CarLocation.Latitude) > 0.0001 || Math.Abs(LastAreasGeolocation.Longitude - CarLocation.Longitude) > 0.0001)
                {
                    Task.Run(LoadAreasData);
                }
            }
            catch
            {
            }
        }

        async void UpdatePaymentInfo()
        {
            try
            {
                if (Math.Abs(LastAreasGeolocation.Latitude - CarLocation.Latitude) > 0.0001 || Math.Abs(LastAreasGeolocation.Longitude - CarLocation.Longitude) > 0.0001)
                {
                    // Uses the same movement test, then passes the fetched shop data to
                    // Data.UpdateShopInfo.
                    Task.Run(async () => Data.UpdateShopInfo(await MFService.GetShopData()));
                }
            }
            catch
            {
            }
        }

        public class LocationHint
        {
            public string Name { get; set; }

            private string _SecondaryName;

            public string SecondaryName
            {
                // Values over 40 characters are cut to 37 plus "...", so a 50-character name comes
                // back 40 long.
                get => _SecondaryName?.Length > 40 ? _SecondaryName.Substring(0, 37) + "..." : _SecondaryName;
                set => _SecondaryName = value;
            }

            public string Id { get; set; }

            public string FullName { get; set; }
        }
    }
}
