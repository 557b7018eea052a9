/*
 * Offers the same pins, route, areas and MapAction signals as CustomMap, but on a ContentView, and
 * registers a change callback so each signal reaches ElementPropertyChanged handlers directly.
 * Every signal therefore produces two handler calls: first the action name, then null when the
 * property is reset. The CurrentRegion setter sends the move signal only for non-null values.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SelriVio.Core;
using SelriVio.Client.ClientSideV2;

namespace SelriVio.Client.ExtendedControlsV2
{
    public class CustomMapView : ContentView, IMap
    {
        public const string MAP_ACTION_REFRESH_MAP_ITEMS = "REFRESH_MAP_ITEMS";
        public const string MAP_ACTION_MOVE_TO_REGION = "MOVE_TO_REGION";
        public const string MAP_ACTION_REFRESH_MAP_AREAS = "REFRESH_MAP_AREAS";

        public static readonly BindableProperty MapActionProperty = BindableProperty.Create("MapAction", typeof(string), typeof(CustomMap), null, BindingMode.OneWay,null,OnItemActionChanged);

        public MapPage MapPage { get; set; }

        public bool MyLocationEnabled { get; set; }

        public bool Animated { get; set; } = true;
        public bool Zoomed { get; set; } = true;

        public bool IsForceMoveCamera { get; set; }
        public bool IsOnAppearing { get; set; }

        public bool AllowMove { get; set; } = true;

        public List<CustomArea> CustomAreas { get; set; } = new List<CustomArea>();

        public string MapAction
        {
            get { return (string)GetValue(MapActionProperty); }
            private set { SetValue(MapActionProperty, value); }
        }

        public CustomMapView()
        {
            customPins = new List<CustomPin>();
            route = new List<GeoLocation>();
        }

        #region PUBLIC METHODS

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

        /// <summary>
        /// Uses CustomMap's constants, which hold the same strings as this class's own.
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

        public void RefreshAreas()
        {
            MapAction = CustomMap.MAP_ACTION_REFRESH_MAP_AREAS;
            MapAction = null;
        }

        public event Action<string> ElementPropertyChanged;
        /// <summary>
        /// Passes on the property's current value, which equals newValue at this point; if no
        /// handler is attached, the change is not forwarded.
        /// </summary>
        static void OnItemActionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = bindable as CustomMapView;
            if (map.ElementPropertyChanged != null)
                map.ElementPropertyChanged(map.MapAction);
        }

        /// <summary>
        /// Stores the region without the move signal that the CurrentRegion setter sends.
        /// </summary>
        public void SetCurrentRegion(GeoLocation region)
        {
            currentRegion = region;
        }

        public event Action<bool> ChangeScrollState;
        /// <summary>
        /// Raises ChangeScrollState with the flag, true by default, if any handler is attached.
        /// </summary>
        public void OnChangeScrollState(bool isEnable = true)
        {
            ChangeScrollState?.Invoke(isEnable);
        }

        #endregion
    }
}
