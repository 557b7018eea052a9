/*
 * Runs the main map screen: a platform-specific map, a search box with up to five address hints,
 * and the order-detail and current-orders controls. Typing two or more characters fetches hints,
 * and tapping a hint geocodes it, first with the device geocoder and then with the Google geocode
 * web API by place id. The map is then recentred and CarLocation is set. Setting CarLocation to a
 * new point marks prices stale, closes the detail view and refreshes payment info and map areas.
 * The fill button starts a new order once a car is known, or sends the user to car selection.
 */
using SelriVio.Client.ClientSide;
using SelriVio.Client.ClientSide.Helper;
using SelriVio.Client.ClientSideV2.Views;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using System.Runtime.CompilerServices;

namespace SelriVio.Client.ClientSideV2
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MapPage : TrackedPage
    {
        public const string MapApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        /// <summary>
        /// Prefix for the geocode request that HintTapped builds when the device geocoder finds
        /// nothing.
        /// </summary>
        public static string MapApiHost = "https://maps.googleapis.com";

        Geocoder geocoder = new Geocoder();
        GeoLocation carLocation; //Координаты выбранной точки
        /// <summary>
        /// Cleared each time CarLocation changes to a different point.
        /// </summary>
        bool pricesActual = false;

        GeoLocation LastAreasGeolocation = new GeoLocation(0, 0); //Геопозиция, для которой в последний раз запрашивались области

        /// <summary>
        /// One-shot flag: the next TextChanged event is swallowed and the flag reset.
        /// EntrySearch_Unfocused sets it so that restoring the address fetches no hints.
        /// </summary>
        public bool BlockTextchangedEvent = false;

        public override string Tag
        {
            get { return "Главная страница"; }
        }

        public GeoLocation CarLocation
        {
            get
            {
                return carLocation;
            }
            set
            {
                // Null is compared as (0,0), and only coordinates count, not Address. Setting the
                // same latitude and longitude again, or null while at (0,0), returns before any
                // refresh runs.
                if ((carLocation?.Latitude ?? 0d) == (value?.Latitude ?? 0d) && (carLocation?.Longitude ?? 0d) == (value?.Longitude ?? 0d))
                    return;

                carLocation = value;
                pricesActual = false;

                OrderDetailInfo.CloseView();
                UpdatePaymentInfo();
                UpdatePaymentRestriction();

                UpdateMapAreas();
            }
        }

        public Entry SearchBox { get { return entrySearch; } }

        public IMap Map { get; set; } //Карта. Имеет тип IMap, чтобы от платформы был независим. Для Android - класс CustomMap, для IOS - CustomMapView

        /// <summary>
        /// Assigned in the constructor, so it points to the most recently created page.
        /// </summary>
        public static MapPage Instance;
        public OrderDetailInfo OrderDetailInfo { get; private set; } = null; //Контрол, отображающий данные о выбранной машине, выбранном и доступном топливе и способах заправки по адресу
        public CurrentOrdersView CurrentOrdersView { get; private set; } = null; //Контрол с перечнем текущих заказов, созданных с данного устройства

        public static List<CustomArea> CustomAreas; //Имеющиеся у клиента области из таблицы CustomAreas

        private static bool firstTimeCreate = false;
        /// <summary>
        /// Set while a tapped hint is being resolved and cleared once the map has moved or the web
        /// lookup has thrown.
        /// </summary>
        bool blockSearch = false;
        /// <summary>
        /// Set by CreateNewOrder just before the detail view is opened.
        /// </summary>
        public bool blockDetaiInfo = false;

        public static bool LocationTimerActive;
        public static bool RefreshOrdersTimerActive;
        public static bool NeedRefreshMapAreas;

        public Label Snippet { get { return pinSnippet; } }
        public StackLayout Callout { get { return slCallout; } }

        public static bool FirstTimeCreate { set { firstTimeCreate = value; } }

        List<LocationHint> locationsHint = new List<LocationHint>();

        public MapPage()
        {
            // InitializeComponent must run first because Initialize uses the XAML-named elements
            // cvMap, slHints and entrySearch.
            InitializeComponent();
            Initialize();

            firstTimeCreate = true;

            Instance = this;
        }

        /// <summary>
        /// Builds the map for the current platform, wires the tap and search-box handlers, creates
        /// the two overlay controls and sizes the search area and fill button.
        /// </summary>
        private void Initialize()
        {
            Padding = new Thickness(0, 0, 0, 0);

            //Инициализация карты, в зависимости от OS.
            if (Device.RuntimePlatform == Device.Android)
            {
                // Map is typed IMap, so each branch casts it back to its concrete view type to
                // place it in cvMap.
                Map = new CustomMap
                {
                    IsShowingUser = true,
                    MapType = MapType.Street
                };
                cvMap.Content = Map as CustomMap;
            }
            else
            {
                Map = new CustomMapView();
                cvMap.Content = Map as CustomMapView;
            }            

            TapGestureRecognizer tgrSearch = new TapGestureRecognizer();
            tgrSearch.Tapped += ButtonSearchTapped;
            imgButton.GestureRecognizers.Add(tgrSearch);

            TapGestureRecognizer tgrMenu = new TapGestureRecognizer();
            tgrMenu.Tapped += HamburgerTapped;
            imgMenu.GestureRecognizers.Add(tgrMenu);

            TapGestureRecognizer foundedPlace = new TapGestureRecognizer();
            foundedPlace.Tapped += HintTapped;

            // Hint containers sit only at even indexes of slHints: i = 0..4 gives 0, 2, 4, 6, 8.
            // One recognizer is shared by all five.
            for (int i = 0; i < 5; i++)
            { //5 - число хинт-реузльтатов
                slHints.Children[i * 2].GestureRecognizers.Add(foundedPlace);
            }

            OrderDetailInfo = new OrderDetailInfo();
            CurrentOrdersView = new CurrentOrdersView(this);
            mainGrid.Children.Add(CurrentOrdersView);

            entrySearch.TextChanged += EntrySearch_TextChanged;
            entrySearch.Focused += EntrySearch_Focused;
            entrySearch.Unfocused += EntrySearch_Unfocused;

            // On iOS the search area starts at a fixed height of 60, which EntrySearch_TextChanged
            // grows and HideHints resets.
            if (Device.RuntimePlatform == Device.iOS)
            {
                entrySearch.Padding = new Thickness(40, 0, 40, 0);
                slSearch.HeightRequest = 60;
            }
            else
            {
                entrySearch.Padding = new Thickness(45, 0, 65, 0);
            }
            slSearch.VerticalOptions = LayoutOptions.StartAndExpand;

            // The button takes 70% of the device width, for example 400 gives 280. When the width
            // is not yet known (zero or less), it falls back to 200.
            btnFill.WidthRequest = StaticDeviceInfo.Width * 0.7;
            if (btnFill.WidthRequest <= 0)
                btnFill.WidthRequest = 200;
            btnFill.HeightRequest = Device.RuntimePlatform == Device.iOS ? 50 : 60;
            // The fill button and the search image share one handler.
            btnFill.Clicked += ButtonSearchTapped;

            UpdateTranslations();
            OrderDetailInfo?.UpdateTranslations();

            //Тап на кнопку С карты
            var foundTap = new TapGestureRecognizer();
            imgCard.GestureRecognizers.Add(foundTap);
            // Tapping the card image only shows an alert; it does not change any state.
            foundTap.Tapped += (s, e) =>
            {
                DisplayAlert(StringExtension.Translate("noonlinepayment-caption"), StringExtension.Translate("noonlinepayment-text"), "OK");
            };
        }

        /// <summary>
        /// Re-reads the page's static texts from translation keys. This also resets the pin snippet
        /// to the location-getting text.
        /// </summary>
        public void UpdateTranslations()
        {
            lbCarLocation.Text = StringExtension.Translate("map-carlocation");
            pinSnippet.Text = StringExtension.Translate("map-locationgetting");

            btnFill.Text = StringExtension.Translate("order-fill");
            entrySearch.Placeholder = StringExtension.Translate("map-wheretofill");
        }

        private void HamburgerTapped(object sender, EventArgs e)
        {
            // The side menu opens only when the main page has a master page.
            if (MainPage.Instance.masterPage != null)
                MainPage.Instance.IsPresented = true;
        }

        /// <summary>
        /// Resolves a tapped hint to coordinates, puts its name in the search box and moves the map
        /// and CarLocation there.
        /// </summary>
        private async void HintTapped(object sender, EventArgs args)
        {
            Extensions.GrayOnControlTapped(sender, args);
            // Gives the gray tap feedback a moment on screen before the lookup begins.
            await Task.Delay(50);

            // The sender is a hint container whose first child is the HintLabel that
            // EntrySearch_TextChanged filled with its LocationHint.
            StackLayout container = sender as StackLayout;
            if (container != null)
            {
                if (container.Children.Count > 0)
                {
                    View view = container.Children[0];
                    HintLabel foundedPlace = view as HintLabel;

                    if (foundedPlace != null)
                    {
                        if (foundedPlace.Hint != null)
                        {
                            LocationHint location = foundedPlace.Hint;

                            HideHints();
                            blockSearch = true;
                            // Assigning Text raises TextChanged in the same way typing does.
                            entrySearch.Text = location.Name + ", " + location.SecondaryName;

                            indcLoading.IsVisible = true;
                            indcLoading.IsRunning = true;

                            GeoLocation lonlat = new GeoLocation();
                            IEnumerable<Position> positions = null;

                            try
                            {
                                // An exception here is logged and treated like an empty result, so
                                // control falls through to the web lookup.
                                positions = await geocoder.GetPositionsForAddressAsync(location.FullName);
                            }
                            catch (Exception e)
                            {
                                GoogleAnalyticsHelper.SendException("MapPage:HintTapped " + e.Message, false);
                                positions = null;
                            }

                            if ((positions != null) && (positions.Count() > 0))
                            {
                                lonlat.Latitude = positions.First().Latitude;
                                lonlat.Longitude = positions.First().Longitude;
                            }
                            else
                            {
                                using (HttpClient hc = new HttpClient())
                                {
                                    // The fallback looks the place up by its Id rather than its
                                    // name and takes the first result.
                                    Uri gmapUri = new Uri(string.Format(MapApiHost + "/maps/api/geocode/json?place_id={0}&key={1}", location.Id, MapApiKey));
                                    try
                                    {
                                        dynamic obj = JsonConvert.DeserializeObject(await hc.GetStringAsync(gmapUri));
                                        if (obj == null)
                                            return;

                                        // The JSON numbers are converted to the double coordinates
                                        // through the dynamic assignment. An empty results array
                                        // throws here and ends in the catch below.
                                        lonlat.Latitude = obj.results[0].geometry.location.lat;
                                        lonlat.Longitude = obj.results[0].geometry.location.lng;
                                    }
                                    catch (Exception e)
                                    {
                                        // Both lookups failed: the map and CarLocation stay as
                                        // they were.
                                        GoogleAnalyticsHelper.SendException("MapPage:HintTapped " + e.Message, false);
                                        indcLoading.IsVisible = false;
                                        indcLoading.IsRunning = false;
                                        blockSearch = false;
                                        return;
                                    }
                                }
                            }

                            indcLoading.IsVisible = false;
                            indcLoading.IsRunning = false;
                            // Areas and items are refreshed and the map is animated to the point
                            // before CarLocation is set, which runs its own refreshes only if the
                            // point differs.
                            Map.RefreshMapItems();
                            Map.RefreshAreas();
                            Map.Animated = true;
                            Map.CurrentRegion = lonlat;
                            CarLocation = lonlat;
                            blockSearch = false;
                            // The pin margin follows the detail view's open state as it stands
                            // after CarLocation has been set.
                            SetPinMargin(OrderDetailInfo.IsOpen);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty box hides the hints, a single character does nothing, and two or more
        /// characters fetch hints.
        /// </summary>
        private async void EntrySearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (BlockTextchangedEvent)
            {
                BlockTextchangedEvent = false;
                return;
            }

            if (entrySearch == null || string.IsNullOrEmpty(entrySearch.Text))
                HideHints();
            else if (entrySearch.Text.Length > 1)
            {
                var locations = await GetLocationHint();
                if (locations == null)
                    return;

                // The first hints fill the containers in order, and the remaining containers are
                // hidden. For example, 3 hints show containers 0, 2 and 4 and hide 6 and 8. Hints
                // beyond five are not shown.
                for (int i = 0; i < 5; i++) // здесь уже в любом случае будет 5 хинтлейблов 
                {
                    if (locations.Count - 1 >= i)
                    {
                        var index = i * 2;
                        slHints.Children[index].IsVisible = true;
                        StackLayout sl = slHints.Children[index] as StackLayout;
                        (sl.Children[0] as Label).Text = locations[i].Name;
                        (sl.Children[1] as Label).Text = locations[i].SecondaryName;
                        (sl.Children[0] as HintLabel).Hint = locations[i];
                    }
                    else
                    {
                        slHints.Children[i * 2].IsVisible = false;
                    }
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Height grows by 53 per hint: 3 hints give 60 + 159 = 219.
                    slSearch.HeightRequest = 60 + locations.Count * 53;
                }
            }
        }

        private void EntrySearch_Focused(object sender, FocusEventArgs e)
        {
            // Clearing the text raises TextChanged with an empty value, which hides the hints.
            entrySearch.Text = string.Empty;
        }

        private void EntrySearch_Unfocused(object sender, FocusEventArgs e)
        {
            // Leaving the box empty restores the current location's address, and the flag stops
            // that change from fetching hints.
            if (string.IsNullOrEmpty(entrySearch.Text) && CarLocation != null)
            {
                BlockTextchangedEvent = true;
                entrySearch.Text = CarLocation.Address;
            }
        }

        /// <summary>
        /// Hide active places from search textbox to slHints stacklayout
        /// </summary>
        public void HideHints()
        {
            // Every child of slHints is hidden, not only the hint containers.
            foreach (View v in slHints.Children)
            {
                v.IsVisible = false;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                slSearch.HeightRequest = 60;
            }
        }

        /// <summary>
        /// Does nothing until a location exists. Otherwise it hides the current orders and either
        /// opens a new order or sends the user to car selection.
        /// </summary>
        private void ButtonSearchTapped(object sender, EventArgs args)
        {
            if (CarLocation == null)
                return;

            CurrentOrdersView.Hide();

            if (OrderDetailInfo.Car == null)
            {
                // A null Cars list gives null, not 1, so it falls through to the car selection
                // page.
                if (SelriVio.Core.MFData.ActiveClient.Cars?.Count == 1)
                {
                    OrderDetailInfo.Car = SelriVio.Core.MFData.ActiveClient.Cars[0];
                    CreateNewOrder(OrderDetailInfo.Car, true);
                    return;
                }
                ClientCarsPage carPage = new ClientCarsPage(CarLocation != null);
                App.NavPage = new NavigationPage(carPage, false)
                {
                    Title = StringExtension.Translate("order-selectcar")
                };

                // Replaces the app's root page with a new MainPage around the car list.
                // OnAppearing is then called on it directly.
                Application.Current.MainPage = new MainPage(App.NavPage);
                carPage.OnAppearing();
            }
            else
            {
                CreateNewOrder(OrderDetailInfo.Car, true);
            }
        }

        /// <summary>
        /// Opens the new-order detail view only when the caller says a location was chosen or
        /// CarLocation is already set.
        /// </summary>
        public void CreateNewOrder(Car curCar, bool locationChoosen = false)
        {
            if (locationChoosen || CarLocation != null)
            {
                blockDetaiInfo = true;
                OpenDetailInfo(curCar, OrderDetailInfo.OrderDetailType.NewOrder, null);
            }
        }
    }
}
