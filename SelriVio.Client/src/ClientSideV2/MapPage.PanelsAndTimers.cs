/*
 * Drives the map screen's panels and background refresh loops. OpenDetailInfo and HideDetailInfo
 * slide the order detail panel up from the bottom of mainGrid and back down, toggling the fill
 * button, search box and map scrolling to match. OnAppearing sets up the page and starts
 * StartLocationTimer, which polls for a usable position and then starts StartOrdersRefreshTimer to
 * reload orders and boosters once a minute. Loop state is shared through the LocationTimerActive
 * and RefreshOrdersTimerActive flags. UpdateMapAreas fetches delivery polygons near CarLocation,
 * and ClearMapAreas empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelriVio.Client;
using SelriVio.Client.ClientSideV2.Views;
using SelriVio.Client.Helpers;
using SelriVio.Client.IHelpers;
using SelriVio.Core;
using Xamarin.Forms;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Core.BusinessLayer.ObjectModel;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core.BusinessLayer;
using System.Collections.Concurrent;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    public partial class MapPage : TrackedPage
    {
        /// <summary>
        /// Being async void, this cannot be awaited, so callers continue once it reaches its first
        /// await. The panel is added to mainGrid here and removed in HideDetailInfo, so each open
        /// should be paired with a hide.
        /// </summary>
        public async void OpenDetailInfo(Car curCar, OrderDetailInfo.OrderDetailType type = OrderDetailInfo.OrderDetailType.NewOrder, Order order = null)
        {
            // Puts the panel in row 1 with no row spacing and makes it visible: iOS uses Opacity
            // and Android uses IsVisible.
            if (mainGrid.RowSpacing > 0 || Device.RuntimePlatform == Device.iOS)
            {
                mainGrid.RowSpacing = 0;
                Grid.SetRow(OrderDetailInfo, 1);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    OrderDetailInfo.Opacity = 1;
                } 
                if (Device.RuntimePlatform == Device.Android)
                  	OrderDetailInfo.IsVisible = true;
            }

            // Fuel prices and payment types load only when MFService.IsOrg is false. pricesActual
            // keeps the result of RefreshFuelList, so a false result makes the next open try
            // again. A missing CarLocation sends 0, 0.
            if (!pricesActual && !MFService.IsOrg)
            {
                App.ClearTestLog();
                pricesActual = await MFService.RefreshFuelList(CarLocation?.Latitude ?? 0, CarLocation?.Longitude ?? 0);
                await App.ShowTestLog(App.Current.MainPage);
                
                App.ClearTestLog();
                await MFService.GetPaymentTypes();
                await App.ShowTestLog(App.Current.MainPage);
            }

            OrderDetailInfo.UpdateInfo(curCar, type, order);
            mainGrid.Children.Add(OrderDetailInfo);
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnFill.Opacity = 0;
            }

            if (Device.RuntimePlatform == Device.Android)
                btnFill.IsVisible = false;

            HideHints();

            // Target panel height, e.g. NewOrder on an iOS device whose version string lacks
            // "iPhone4" gives 455 - 50 = 405.
            int height = type == OrderDetailInfo.OrderDetailType.BeforeCommit ? 280 : 455;

            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DependencyService.Get<IAPIHelper>().GetDeviceVersion().Contains("iPhone4"))
                {
                    height -= 20;
                }
                else
                { 
                    height -= 50;
                }
                // Height is set on the panel, its Container and its SView together so all three
                // match.
                Device.BeginInvokeOnMainThread(() =>
                { 
                    OrderDetailInfo.HeightRequest = height;
                    OrderDetailInfo.Container.HeightRequest = height;
                    OrderDetailInfo.SView.HeightRequest = height; 
                });
                if (type == OrderDetailInfo.OrderDetailType.NewOrder)
                {
                    Grid.SetRow(OrderDetailInfo, 0);
                    Grid.SetRowSpan(OrderDetailInfo, 1); 
                }
                else
                {
                    Grid.SetRow(OrderDetailInfo, 0);
                    Grid.SetRowSpan(OrderDetailInfo, 1); 
                }
            }

            OrderDetailInfo.UpdateTranslations();

            // The target rectangle's top edge is the grid height minus the panel height (800 - 405
            // = 395), so the 550 ms animation pins the panel to the bottom of the grid.
            Rectangle r = new Rectangle(OrderDetailInfo.X, this.mainGrid.Height - height, OrderDetailInfo.Width, height);
            await OrderDetailInfo.LayoutTo(r, 550, Easing.CubicIn);
            OrderDetailInfo.IsOpen = true;
            // The search box stays usable only while a new order is being built.
            SearchBox.IsEnabled = (type == OrderDetailInfo.OrderDetailType.NewOrder);

            if (type == OrderDetailInfo.OrderDetailType.BeforeCommit)
            {
                // Map scrolling is turned off while the panel shows BeforeCommit; HideDetailInfo
                // turns it back on.
                Map.OnChangeScrollState(false);
            }

            SetPinMargin(true);
            if (Device.RuntimePlatform == Device.Android)
                await OrderDetailInfo.SView.ScrollToAsync(0, height, false);

            // The address under the pin shows only when the page's CarLocation has a non-empty
            // address.
            if (!string.IsNullOrEmpty(App.Instance.mapPage.CarLocation?.Address))
            {
                pinSnippet.Text = App.Instance.mapPage.CarLocation?.Address;
                pinSnippet.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs on the main thread on iOS. It changes the pin and callout margins only when the
        /// panel is closing (50 and 160 bottom margin); opening leaves them as they are.
        /// </summary>
        private void SetPinMargin(bool isDetailOpen)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!isDetailOpen)
                    {
                        imgPin.Margin = new Thickness(0, 0, 0, 50);
                        slCallout.Margin = new Thickness(0, 0, 0, 160);
                    }
                });
            }
        }

        /// <summary>
        /// Removes the panel from the grid, then sends it below the page with a 20 ms animation. It
        /// always returns true once the animation finishes.
        /// </summary>
        public async Task<bool> HideDetailInfo()
        {
            mainGrid.Children.Remove(OrderDetailInfo);

            if (Device.RuntimePlatform == Device.iOS)
                btnFill.Opacity = 1;

            if (Device.RuntimePlatform == Device.Android)
                btnFill.IsVisible = true;

            Rectangle r = new Rectangle(OrderDetailInfo.X, this.Height, OrderDetailInfo.Width, OrderDetailInfo.Height);
            await OrderDetailInfo.LayoutTo(r, 20, Easing.CubicOut);
            OrderDetailInfo.IsOpen = false;
            SearchBox.IsEnabled = true;
            SetPinMargin(false);

            Map.OnChangeScrollState(true);
            return true;
        }

        /// <summary>
        /// With forceClose the orders view is hidden at once. Otherwise it shows only if the active
        /// client has an order whose Status.IsActive is true; a null Status counts as inactive.
        /// </summary>
        public void ShowCurrentView(bool forceClose = false)
        {
            if (CurrentOrdersView == null)
                return;

            if (forceClose)
            {
                CurrentOrdersView.Hide();
                return;
            }

            Order activeOrder = MFData.ActiveClient?.Orders?.ToList()?.FirstOrDefault(x => x.Status?.IsActive ?? false);

            if (activeOrder != null)
            {
                CurrentOrdersView.Show();
                return;
            }

            CurrentOrdersView.Hide();
        }

        /// <summary>
        /// blockDetaiInfo is read several times here and cleared near the end, so its effect lasts
        /// for one appearance only.
        /// </summary>
        protected override async void OnAppearing()
        {
            UpdateTranslations();

            Map.IsOnAppearing = true;

            // On iOS the panel is made transparent before layout unless the detail panel is
            // blocked.
            if (!blockDetaiInfo && Device.RuntimePlatform == Device.iOS)
                OrderDetailInfo.Opacity = 0;

            base.OnAppearing();

            HideHints();

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android a 50 ms pause comes before the views update; after that, both
                // platforms take the same branch.
                await Task.Delay(50);

                if (!blockDetaiInfo)
                {
                    ShowCurrentView();
                    await HideDetailInfo();
                }
                else
                {
                    ShowCurrentView(true);
                }
            }
            else
            {
                if (!blockDetaiInfo)
                {
                    ShowCurrentView();
                    await HideDetailInfo();
                }
                else
                {
                    ShowCurrentView(true);
                }
            }

            Map.MapPage = this;

            // When blocked on Android, the search entry is focused and then unfocused 20 ms later.
            if (blockDetaiInfo && Device.RuntimePlatform == Device.Android)
            {
                entrySearch.Focus();
                await Task.Delay(20);
                entrySearch.Unfocus();
            }

            // The location loop starts on every appearance, and it starts the orders loop.
            StartLocationTimer();
            blockDetaiInfo = false;

            Opened(null);

            SetFCMToken();

            if (NeedRefreshMapAreas)
            {
                UpdateMapAreas();
            }
        }

        /// <summary>
        /// The lifted comparison ActiveClient?.ServiceID &gt; 0 is false when there is no active
        /// client. The token is sent only for an authorized client that allows messages.
        /// </summary>
        private void SetFCMToken()
        {
            if ((MFData.ActiveClient?.ServiceID > 0) && MFService.Authorized)
            {
                if (MFData.ActiveClient?.AllowMessages ?? false)
                {
                    MFService.FCMToken = DependencyService.Get<IPushNotificationsHelper>().GetFCMToken();

                    // The send runs on the thread pool and is not awaited, so its result and any
                    // failure are not seen here.
                    Task.Run(() =>
                    {
                        return MFService.SendPushToken(MFData.ActiveClient.ServiceID);
                    });
                }
            }
        }

        /// <summary>
        /// Map movement is disabled and the orders view is hidden whenever the page leaves the
        /// screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            Map.AllowMove = false;
            base.OnDisappearing();

            ShowCurrentView(true);
        }

        /// <summary>
        /// On a background task, location requests are started, then the current location is polled
        /// every 100 ms until a reading is accepted or LocationTimerActive is cleared.
        /// </summary>
        public void StartLocationTimer()
        {
            LocationTimerActive = true;
                 
            Task.Run(async () => 
            {
                GeoLocation curLocation = null;
                await Task.Delay(100);
                try
                {
                    DependencyService.Get<IAPIHelper>().StartRequestLocation("");
                    await Task.Delay(100);

                    // Polling goes on while CarLocation is null or both of its coordinates are
                    // small.
                    while (LocationTimerActive && ((CarLocation == null) 
                                                   || ( (Math.Abs(CarLocation.Latitude) < 0.1) && (Math.Abs(CarLocation.Longitude) < 20) )) )
                    {
                        await Task.Delay(100);
                        curLocation = DependencyService.Get<IAPIHelper>().GetCurrentLocation();

                        // A reading is accepted only when |latitude| > 0.1 and |longitude| > 20;
                        // e.g. 0.05, 30 is skipped and polling continues.
                        if ((Math.Abs(curLocation.Latitude) > 0.1) && (Math.Abs(curLocation.Longitude) > 20))
                        {
                            CarLocation = curLocation;
                            break;
                        }
                    }
                }
                finally
                {
                    // Location requests stop even if polling throws.
                    DependencyService.Get<IAPIHelper>().StopRequestLocation();
                }
 
                // The map and search box updates after the loop must run on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    StartOrdersRefreshTimer();
              
                    // The first run after the page is created skips the forced camera move and
                    // Snippet text; later runs do both.
                    if (firstTimeCreate)
                    {
                         firstTimeCreate = false;
                    }
                    else
                    {
                         Map.IsForceMoveCamera = true;
                         Snippet.Text = CarLocation.Address;
                    }
                    Map.CurrentRegion = CarLocation;

                    Map.RefreshMapItems();
                    Map.RefreshAreas();
                    Map.Zoomed = false;
                    Map.Animated = false;
                    // The flag is raised before SearchBox.Text is assigned, so it is already set
                    // when the text changes.
                    BlockTextchangedEvent = true;
                    SearchBox.Text = CarLocation?.Address;
              });
            });
        }

        /// <summary>
        /// The flag check on entry keeps a second loop from starting. The loop ends when the flag
        /// is cleared or there is no active client. Each pass refreshes orders and boosters, then
        /// updates the map, and then waits 60000 ms.
        /// </summary>
        public async void StartOrdersRefreshTimer()
        {
            if (RefreshOrdersTimerActive)
                return;

            RefreshOrdersTimerActive = true;
     
            while (RefreshOrdersTimerActive)
            {
                if (!RefreshOrdersTimerActive)
                    return;

                if (MFData.ActiveClient == null)
                    return;

                await MFService.RefreshOrders();

                await MFService.GetAllBoosters(CarLocation?.Latitude ?? 0, CarLocation?.Longitude ?? 0);

                // The flag is checked again after each await, so clearing it stops the pass before
                // the map is touched.
                if (!RefreshOrdersTimerActive)
                    return;

                await Task.Run(() => { });

                if (!RefreshOrdersTimerActive)
                    return;

                // The map is updated only while the main page's Detail is a MapPage. Pins and
                // areas use this page's Map, but the orders view refreshed is the Detail page's.
                MapPage pg = (Application.Current.MainPage as MainPage)?.Detail as MapPage;

                if (pg != null)
                {
                    AddBoosterPin();
                    Map.RefreshMapItems();
                    Map.RefreshAreas();
                    if (pg.CurrentOrdersView != null)
                        pg.CurrentOrdersView.UpdateInfo();
                }

                await Task.Delay(60000);
            }
        }

        /// <summary>
        /// When areas are turned off, they are cleared, but polygons are still fetched and kept in
        /// CustomAreas.
        /// </summary>
        async void UpdateMapAreas()
        {
            if (!Settings.ShowMapAreas)
            {
                ClearMapAreas();
            }

            try
            {
                // A fetch runs when asked for or when the car has moved more than 0.5 in latitude
                // or longitude since the last fetch, e.g. 50.0 to 50.6.
                if (NeedRefreshMapAreas || Math.Abs(LastAreasGeolocation.Latitude - CarLocation.Latitude) > 0.5 || Math.Abs(LastAreasGeolocation.Longitude - CarLocation.Longitude) > 0.5)
                {
                    // The flag and the reference location update before the fetch, so a failed
                    // fetch is not retried until the next large move or request.
                    NeedRefreshMapAreas = false;
                    LastAreasGeolocation = CarLocation;

                    List<CustomArea> polygons = null;
                    // The fetch and polygon building run off the UI thread.
                    await Task.Run(async () =>
                    {
                        var data = await MFService.GetPolygons(CarLocation.Latitude, CarLocation.Longitude) as DeliveryAreaData;

                        if (data != null)
                        {
                            if (data?.Polygons != null)
                            {
                                polygons = new List<CustomArea>();
                                foreach (DeliveryArea area in data.Polygons)
                                {
                                    // A null Opacity becomes 0 through GetValueOrDefault before
                                    // the colors are built.
                                    CustomArea pg = new CustomArea
                                    {
                                        StrokeColor = CustomArea.GetColor(area.StrokeColor, area.Opacity.GetValueOrDefault()),
                                        FillColor = CustomArea.GetColor(area.FillColor, area.Opacity.GetValueOrDefault()),
                                        StrokeWidth = area.StrokeWidth,
                                        ServerData = area
                                    };
                                    pg.SetPoints(area.Coords);
                                    polygons.Add(pg);
                                }
                            }
                        }
                    });

                    // If the server returns no data, polygons stays null and, when areas are
                    // shown, the map's areas are set to null.
                    CustomAreas = polygons;

                    if (Settings.ShowMapAreas)
                    {
                        Map.CustomAreas = CustomAreas;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Map.RefreshAreas();
                        });
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Does nothing when the map has no areas. Otherwise it sets an empty list and redraws on
        /// the UI thread.
        /// </summary>
        public void ClearMapAreas()
        {
            if (Map.CustomAreas == null || Map.CustomAreas.Count == 0)
                return;

            Map.CustomAreas = new List<CustomArea>();

            Device.BeginInvokeOnMainThread(() =>
            {
                Map.RefreshAreas();
            });
        }
    }
}
