/*
 * Forwards screen views, errors and the user id to the IAnalyticsService that the platform
 * registered in DependencyService. Until Init has run, or when nothing is registered and Get gives
 * null, every call does nothing.
 */
using Xamarin.Forms;

namespace SelriVio.Core
{
    /// <summary>
    /// The analytics service of the platform, registered in DependencyService.
    /// </summary>
    public interface IAnalyticsService
    {
        void SendView(string screenName);
        void SendException(string message, bool isFatal);
        void SetUserId(string userId);
    }

    public static class GoogleAnalyticsHelper
    {
        static IAnalyticsService service;

        public static void Init()
        {
            // Resolved once here, so the platform has to register its service before Init is
            // called.
            service = DependencyService.Get<IAnalyticsService>();
        }

        public static void SendView(string screenName)
        {
            service?.SendView(screenName);
        }

        public static void SendException(string message, bool isFatal = false)
        {
            service?.SendException(message, isFatal);
        }

        public static void SetUserId(string userId)
        {
            service?.SetUserId(userId);
        }
    }
}
