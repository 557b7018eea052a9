// Stand-in for the device services that a phone's platform head registers in DependencyService:
// location (from SELRIVIO_LOCATION, with its address from the Google Geocoding service), files and
// the SQLite database in the phone's data folder, culture, sharing, push notifications, media and
// analytics. Calls, sounds, shares and analytics hits are printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using SelriVio.Client.ClientSideV2;
using SelriVio.Client.IHelpers;
using SelriVio.Core;
using SelriVio.Core.APILayer;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SelriVio.Phone
{
    public class DeviceServices : IAPIHelper, IFileHelper, ISQLiteHelper, ILocalize, IShare, IPushNotificationsHelper, IMediaHelper, IAnalyticsService, ISystemResourcesProvider
    {
        readonly string dataDir;
        readonly Action<string> print;
        readonly GeoLocation location;

        public DeviceServices(string dataDir, string location, Action<string> print)
        {
            this.dataDir = dataDir;
            this.print = print;
            var parts = location.Split(',');
            this.location = new GeoLocation(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        public Action Closed;

        #region IAPIHelper
        /// <summary>
        /// Nothing is ended here: the line is printed, and Closed lets the phone mark the app as
        /// closed.
        /// </summary>
        public void CloseApp()
        {
            print("[the app is closed]");
            Closed?.Invoke();
        }

        public Task<bool> RequestLocationsPermissions() => Task.FromResult(true);
        public List<string> GetLocationProviders() => new List<string> { "gps" };
        /// <summary>
        /// Location updates never start here, so both location calls always give the point passed
        /// to the constructor, and only GetCurrentLocation looks up an address.
        /// </summary>
        public void StartRequestLocation(string provider = "") { }
        public void StopRequestLocation() { }
        public GeoLocation GetCurrentLocation() => new GeoLocation(location.Latitude, location.Longitude) { Address = AddressOf(location) };
        public GeoLocation GetLastKnownLocation() => new GeoLocation(location.Latitude, location.Longitude);

        /// <summary>
        /// The location service's geocoder: the point's address from the Google Geocoding service
        /// that the app calls, or none when it doesn't answer.
        /// </summary>
        static string AddressOf(GeoLocation point)
        {
            try
            {
                using (var client = new HttpClient())
                    return (string)JsonNode.Parse(client.GetStringAsync(FormattableString.Invariant(
                        $"{MapPage.MapApiHost}/maps/api/geocode/json?latlng={point.Latitude},{point.Longitude}&key={MapPage.MapApiKey}")).Result)["results"][0]["formatted_address"];
            }
            catch (Exception)
            {
                return null;
            }
        }
        public void PlayAlertSound() => print("[sound]");
        public string GetAppVersion() => "1.0.0";
        public string GetDeviceVersion() => "Android 10";
        public void ClearCookies() { }
        public void Call(string number) => print("[call] " + number);
        #endregion

        #region IFileHelper, ISQLiteHelper
        public string FullPath(string filename) => Path.Combine(dataDir, filename);
        public string AssetsPath() => dataDir;
        public bool FileExists(string filename) => File.Exists(FullPath(filename));
        public string LoadTextFromFile(string filename) => FileExists(filename) ? File.ReadAllText(FullPath(filename)) : null;

        public bool SaveFile(string filename, byte[] data)
        {
            File.WriteAllBytes(FullPath(filename), data);
            return true;
        }

        public bool SaveTextToFile(string filename, string text)
        {
            File.WriteAllText(FullPath(filename), text);
            return true;
        }

        public SQLiteConnection GetConnection(string dbFileName) => new SQLiteConnection(FullPath(dbFileName));
        #endregion

        #region ILocalize
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;
        public string GetCurrentLanguage() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        public string GetCurrentCountry() => new RegionInfo(CultureInfo.CurrentCulture.Name == "" ? "en-US" : CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;

        public void SetCurrentCultureInfo(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
        #endregion

        public void ShareUrl(string title, string message, string url) => print($"[share] {title}: {message} {url}");

        #region IPushNotificationsHelper
        public Task<bool> Register() => Task.FromResult(true);
        public string GetFCMToken() => "phone-push-token";
        public bool SubscribeToTopic(string topic) => true;
        public bool UnsibscribeToTopic(string topic) => true;
        #endregion

        #region IMediaHelper
        public Task<bool> CheckCameraPermissions() => Task.FromResult(true);
        public Task<bool> CheckGalleryPermissions() => Task.FromResult(true);
        /// <summary>
        /// No camera or gallery here: both calls give a null stream, never an image.
        /// </summary>
        public Task<MemoryStream> TakePhoto() => Task.FromResult<MemoryStream>(null);
        public Task<MemoryStream> PickImage() => Task.FromResult<MemoryStream>(null);
        /// <summary>
        /// Returns the same array; maxWidth and maxHeight are ignored.
        /// </summary>
        public byte[] ResizeImage(byte[] image, float maxWidth, float maxHeight) => image;
        #endregion

        #region IAnalyticsService
        public void SendView(string screenName) => print("[analytics] view " + screenName);
        public void SendException(string message, bool isFatal) => print("[analytics] exception " + message);
        public void SetUserId(string userId) => print("[analytics] user " + userId);
        #endregion

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
