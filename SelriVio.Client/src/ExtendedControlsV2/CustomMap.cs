/*
 * Provides a map control that holds pins, a route and shaded areas, and signals its observers to
 * redraw or move by briefly setting the bindable MapAction to an action name and then back to
 * null. The CurrentRegion setter sends the move signal for any non-null region. CustomArea turns
 * bracketed coordinate text into an outer ring plus hole rings and builds colors from hex strings,
 * while CustomPin is plain pin data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using SelriVio.Core;
using SelriVio.Core.BusinessLayer.ObjectModel;
using SelriVio.Client.ClientSideV2;

namespace SelriVio.Client.ExtendedControlsV2
{
    public class CustomMap : Xamarin.Forms.Maps.Map, IMap
    {
        public const string MAP_ACTION_REFRESH_MAP_ITEMS = "REFRESH_MAP_ITEMS";
        public const string MAP_ACTION_REFRESH_MAP_AREAS = "REFRESH_MAP_AREAS";
        public const string MAP_ACTION_MOVE_TO_REGION = "MOVE_TO_REGION";

        /// <summary>
        /// No change callback is registered, so observers learn of each signal only through this
        /// object's PropertyChanged event.
        /// </summary>
        public static readonly BindableProperty MapActionProperty = BindableProperty.Create("MapAction", typeof(string), typeof(CustomMap), null, BindingMode.OneWay);
        /// <summary>
        /// Static, so it is shared by every map instance; only the constructor taking a MapSpan
        /// clears it, and nothing here sets it back to true.
        /// </summary>
        public static bool IsFirstTime = true;

        public MapPage MapPage { get; set; }

        public bool MyLocationEnabled { get; set; }

        public bool Animated { get; set; } = true;
        public bool IsForceMoveCamera { get; set; }
        public bool IsOnAppearing { get; set; }

        public bool Zoomed { get; set; } = true;

        public bool AllowMove { get; set; } = true;

        public List<CustomArea> CustomAreas { get; set; } = new List<CustomArea>();

        public string MapAction
        {
            get { return (string)GetValue(MapActionProperty); }
            private set { SetValue(MapActionProperty, value); }
        }

        private MapSpan StartMapPoint
        {
            get { return GetStartMapPoint(); }
        }

        /// <summary>
        /// Centres on the IAPIHelper's last known location with a zero-degree span, or on latitude
        /// 0, longitude 0 when that location is null; StartMapPoint calls this again on every read.
        /// </summary>
        public static MapSpan GetStartMapPoint()
        {
            var lastKnownLocation = DependencyService.Get<IAPIHelper>().GetLastKnownLocation();
            if (lastKnownLocation != null)
                return new MapSpan(new Position(lastKnownLocation.Latitude, lastKnownLocation.Longitude), 0, 0);
            return new MapSpan(new Position(0, 0), 0, 0);
        }

        public CustomMap(MapSpan startPos) : base(startPos)
        {
            CustomMap.IsFirstTime = false;
            customPins = new List<CustomPin>();
            route = new List<GeoLocation>();
        }

        public CustomMap()
        {
            customPins = new List<CustomPin>();
            route = new List<GeoLocation>();
        }

        #region PUBLIC METHODS

        /// <summary>
        /// Created in both constructors and exposed without a setter, so callers fill and clear
        /// these same list instances in place.
        /// </summary>
        List<CustomPin> customPins;
        public List<CustomPin> CustomPins
        {
            get { return customPins; }
        }

        List<GeoLocation> route;
        public List<GeoLocation> Route
        {
            get { return route; }
        }

        public CustomPin CenterPin
        {
            get;
            set;
        }

        public event Action<bool> ChangeScrollState;
        public void OnChangeScrollState(bool isEnable = true)
        {
            ChangeScrollState?.Invoke(isEnable);
        }

        /// <summary>
        /// Setting the action and then null makes a real value change on every call, because a
        /// bindable property only notifies when its value differs; without the reset a second
        /// identical request would go unnoticed. Observers get two notifications per call, the
        /// second carrying null.
        /// </summary>
        public void RefreshMapItems()
        {
            MapAction = CustomMap.MAP_ACTION_REFRESH_MAP_ITEMS;
            MapAction = null;
        }

        GeoLocation currentRegion;
        public GeoLocation CurrentRegion
        {
            get { return currentRegion; }
            set
            {
                // A null region is stored, but no move signal is sent.
                currentRegion = value;
                if (value != null)
                    MoveToRegion();
            }
        }

        private void MoveToRegion()
        {
            MapAction = CustomMap.MAP_ACTION_MOVE_TO_REGION;
            MapAction = null;
        }

        /// <summary>
        /// Unlike the CurrentRegion setter, this stores the region without sending the move signal.
        /// </summary>
        public void SetCurrentRegion(GeoLocation region)
        {
            currentRegion = region;
        }

        public void RefreshAreas()
        {
            MapAction = CustomMap.MAP_ACTION_REFRESH_MAP_AREAS;
            MapAction = null;
        }
        #endregion
    }

    public class CustomPin
    {
        public CustomPinType PinType { get; set; }
        public string Caption { get; set; }
        public string Details { get; set; }
        public GeoLocation Location { get; set; }

        public CustomPin(CustomPinType pinType, GeoLocation location, string caption, string details = "")
        {
            PinType = pinType;
            Location = location;
            Caption = caption;
            Details = details;
        }
    }

    public class CustomArea
    {
        public Color StrokeColor { get; set; } = Color.Transparent;
        public float? StrokeWidth { get; set; } = 0;
        public DeliveryArea ServerData { get; set; }
        public List<GeoLocation> OuterPoints { get; set; }
        public List<List<GeoLocation>> InnerPoints { get; set; }
        public Color FillColor { get; set; }

        /// <summary>
        /// Strips any '#' and prefixes an FF alpha, so "#3366CC" becomes "#FF3366CC", then scales
        /// alpha by opacity; with the default opacity of 0 the result is fully transparent. Any
        /// exception, such as a null color string, returns Transparent.
        /// </summary>
        public static Color GetColor(string color, double opacity = 0)
        {
            try
            {
                var result = Color.FromHex("#FF" + color.Replace("#", ""));
                result = result.MultiplyAlpha(opacity);
                return result;
            }
            catch 
            {
                return Color.Transparent;
            }
        }

        /// <summary>
        /// The first parsed ring becomes the outer boundary and the rest become holes; when parsing
        /// returns null, both lists keep their previous values.
        /// </summary>
        public void SetPoints(string rawData)
        {
            var all = ParseCoords(rawData);
            if (all != null)
            {
                OuterPoints = all.FirstOrDefault() ?? new List<GeoLocation>();
                InnerPoints = all.Skip(1).ToList();
            }
        }

        public static List<List<GeoLocation>> ParseCoords(string rawData)
        {
            try
            {
                var result = new List<List<GeoLocation>>();
                rawData = rawData.Replace(" ", string.Empty);

                // Tagging each bracket with '/' leaves a token for every bracket position after
                // the split; the "/," tokens, which come from "],[" between sibling rings, are
                // then dropped.
                rawData = rawData.Replace("[", "[/");
                rawData = rawData.Replace("]", "]/");

                var items = rawData.Split(new[] { "[", "]" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => x != "/,");

                // Drops the outermost bracket pair. For "[[[1,2],[3,4]]]" the tokens left are "/",
                // "/1,2", "/3,4", "/", "/": the first opens a ring, both points are added, the
                // next closes the ring into the result, and the last opens a ring that is never
                // added.
                items = items.Skip(1).Take(items.Count() - 2);

                int count = -1;

                bool openNew = true;
                List<GeoLocation> current = null;

                foreach (var item in items)
                {
                    var cleanItem = item.Replace("/", string.Empty);
                    if (string.IsNullOrEmpty(cleanItem))
                    {
                        // Empty tokens alternate between opening a new ring and closing the
                        // current one; a closed ring with no points is not added.
                        if (openNew)
                        {
                            current = new List<GeoLocation>();
                            count++;
                            openNew = false;
                        }
                        else
                        {
                            if (current.Count() != 0)
                            {
                                result.Add(current);
                            }
                            openNew = true;
                        }
                    }
                    else
                    {
                        var splitted = cleanItem.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        // Tokens that do not split into exactly two parts are skipped; the first
                        // part becomes the latitude and the second the longitude.
                        if (splitted.Count() == 2)
                        {
                            current.Add(new GeoLocation()
                            {
                                Latitude = splitted[0].GetDouble(0),
                                Longitude = splitted[1].GetDouble(0)
                            });
                        }
                    }
                }

                return result;
            }
            catch (Exception)
            { }
            // Reached when any exception occurs, for example with null input or a coordinate token
            // that comes before any ring has opened.
            return null;
        }
    }
}
