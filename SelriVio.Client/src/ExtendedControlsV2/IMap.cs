/*
 * Declares a map control's contract: state flags, current region, centre pin, a MapPage reference,
 * pin, route and area lists, plus methods to refresh items and areas and toggle scrolling.
 */
using System.Collections.Generic;

namespace SelriVio.Client.ExtendedControlsV2
{
    using SelriVio.Core;
    using SelriVio.Client.ClientSideV2;
    public interface IMap
    {
        bool MyLocationEnabled { get; set; }
        bool Animated { get; set; }
        bool Zoomed { get; set; }
        bool IsForceMoveCamera { get; set; }
        bool AllowMove { get; set; }
        bool IsOnAppearing { get; set; }        
        GeoLocation CurrentRegion { get; set; }
        CustomPin CenterPin { get; set; }

        MapPage MapPage { get; set; }

        /// <summary>
        /// Get-only, as is Route, so callers change these lists in place; CustomAreas alone can be
        /// replaced whole.
        /// </summary>
        List<CustomPin> CustomPins { get; }
        List<GeoLocation> Route { get; }

        List<CustomArea> CustomAreas { get; set; }

        void RefreshMapItems();

        void RefreshAreas();

        void OnChangeScrollState(bool isEnable);
    }
}
