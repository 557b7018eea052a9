// Stand-in for the Xamarin.Forms.Maps package: the map control, its types and the device's
// geocoder. Drawing the map is the platform renderer's work and is not rebuilt here.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
        }
    }

    public class Map : View
    {
        public Map()
        {
        }

        public Map(MapSpan region)
        {
        }

        public bool IsShowingUser { get; set; }
        public MapType MapType { get; set; }
    }

    /// <summary>
    /// The device's geocoder: a plain stand-in that finds nothing.
    /// </summary>
    public class Geocoder
    {
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            return Task.FromResult(Enumerable.Empty<Position>());
        }
    }
}
