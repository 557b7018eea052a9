using System.Collections.Generic;
using System.Threading.Tasks;

using SelriVio.Core.BusinessLayer.ObjectModel;      // GeoLocation

namespace SelriVio.Core
{
    /// <summary>
    /// Device services implemented per platform; core code reaches the device only through this
    /// contract.
    /// </summary>
    public interface IAPIHelper
    {
        void CloseApp();
        Task<bool> RequestLocationsPermissions();
        List<string> GetLocationProviders();
        /// <summary>
        /// Updates started here continue until StopRequestLocation is called.
        /// </summary>
        void StartRequestLocation(string provider = "");
        void StopRequestLocation();
        GeoLocation GetCurrentLocation();
        GeoLocation GetLastKnownLocation();
        void PlayAlertSound();

        string GetAppVersion();		// В формате, например, 3.1.3.
        string GetDeviceVersion();	// В формате, например, iOS 11.3 или Android 6.

        void ClearCookies();		// Очищаем файлы куки перед вызовом страницы "О Компании".

        void Call(string number);	// Вызвать указанный номер для связи с клиентом.
    }
}
