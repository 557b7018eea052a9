namespace SelriVio.Core
{
    /// <summary>
    /// A point on the map; kept as JSON in AppState.
    /// </summary>
    public class GeoLocation
    {
        public GeoLocation()
        {
        }

        public GeoLocation(double lat, double lng)
        {
            Latitude = lat;
            Longitude = lng;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
    }
}
