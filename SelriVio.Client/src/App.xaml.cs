/*
 * Application root for the client. The constructor picks the first screen: an authorization page
 * when the stored active client has a phone number or car number, otherwise a registration flow
 * held in NavPage. OnStart prepares the database and location tracking, and OnSleep stops timers
 * and location updates and saves app state. The test-log helpers show recorded requests and
 * responses. BackButtonPressed decides whether a hardware back press is handled inside the app,
 * returning true when it is.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Core;
using SelriVio.Core.Common;
using Plugin.Settings.Abstractions;
using SelriVio.Client.ClientSideV2.Pages;

namespace SelriVio.Client
{
    public partial class App : Application
    {
        /// <summary>
        /// Set only in the registration branch of the constructor, so it can stay null;
        /// SetNavigationTitle checks for that.
        /// </summary>
        public static ClientSideV2.NavigationPage NavPage;
        public static App Instance;
        public ClientSideV2.MapPage mapPage;


        public App()
        {
            InitializeComponent();
            GoogleAnalyticsHelper.Init();
            Instance = this;
            mapPage = new ClientSideV2.MapPage();

            // A positive phone number or a non-empty car number counts as an existing client; a
            // null ActiveClient makes both tests false and leads to registration.
            if (MFData.ActiveClient?.PhoneNumber > 0 || !string.IsNullOrEmpty(MFData.ActiveClient?.CarNumber))
            {
                MFService.IsOrg = !string.IsNullOrEmpty(MFData.ActiveClient?.CarNumber);
                MainPage = new ClientSideV2.AutorizationPage();
            }
            else
            {
                // Here the car number is always null or empty, so IsOrg becomes false.
                MFService.IsOrg = !string.IsNullOrEmpty(MFData.ActiveClient?.CarNumber);
                NavPage = new ClientSideV2.NavigationPage(new ClientSideV2.RegistrationPage1(), false) { Title = "registration-title".Translate() };
                MainPage = NavPage;
            }

        }
        private void Test()
        {

        }
        public void SetNavigationTitle(string title)
        {
            if (NavPage != null)
            {
                NavPage.Title = title;
            }
        }

        protected override async void OnStart()
        {
            // The database is initialized before the permission prompt is awaited.
            MFData.DBInit(AppType.Client);

            bool locationPermission = await DependencyService.Get<IAPIHelper>().RequestLocationsPermissions();

            if (locationPermission)
            {
                // Location is enabled only when the main page is a MainPage showing a MapPage as
                // its detail; otherwise the method stops here.
                var mainP = MainPage as ClientSideV2.MainPage;
                if (mainP == null)
                    return;
                var mapP = mainP.Detail as ClientSideV2.MapPage;
                if (mapP == null)
                    return;

                mapP.Map.MyLocationEnabled = locationPermission;

                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IAPIHelper>().StartRequestLocation();
                }
            }
        }

        protected override void OnSleep()
        {
            ClientSideV2.MapPage.RefreshOrdersTimerActive = false;
            ClientSideV2.MapPage.LocationTimerActive = false;
            DependencyService.Get<IAPIHelper>().StopRequestLocation();


            // State is cleared and saved first, so a client without a login date leaves no saved
            // session behind.
            Settings.AppState.LastActivityDate = DateTime.MinValue;
            Settings.AppState.ActiveClientId = 0;
            Settings.AppState.Save();

            if ((MFData.ActiveClient?.LogInDate ?? DateTime.MinValue) == DateTime.MinValue)
                return;

            // Reached only when a login date exists; the session is saved with the current time
            // and client id.
            Settings.AppState.LastActivityDate = DateTime.Now;
            Settings.AppState.ActiveClientId = MFData.ActiveClient.ServiceID;
            // The car location comes from the MapPage created in the constructor, and may be null.
            Settings.AppState.CarLocation = mapPage?.CarLocation;
            Settings.AppState.IsOrg = MFService.IsOrg;
            Settings.AppState.Save();

        }

        protected override void OnResume()
        {

        }

        public static void ClearTestLog()
        {
            MFService.ReqLog.Clear();
        }

        /// <summary>
        /// Each log entry shows two alerts in sequence, request then response. Always returns true.
        /// </summary>
        public static async Task<bool> ShowTestLog(Page page)
        {
            if (page == null || !MFService.TestMode)
                return true;

           foreach (var req in MFService.ReqLog)
           {
               await page.DisplayAlert("system-request".Translate(), req.request, "dialog-ok".Translate());
               await page.DisplayAlert("system-response".Translate(), req.response, "dialog-ok".Translate());
           }


            return true;
        }

        /// <summary>
        /// True means the back press was consumed; false lets it proceed.
        /// </summary>
        public async Task<bool> BackButtonPressed()
        {
            var mainP = MainPage as ClientSideV2.MainPage;
            if (mainP == null)
                return false;

            if (mainP.IsPresented)
            {
                //side menu
                mainP.IsPresented = false;
                return true;
            }
            else if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
            {
                //popup
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
                return true;
            }

            else if (mainP?.Detail is ClientSideV2.MapPage)
            {

                var mapP = mainP.Detail as ClientSideV2.MapPage;
                // With the order detail open, back hides an in-progress order or returns a
                // before-commit order to the new-order state.
                if (mapP.OrderDetailInfo?.IsOpen == true)
                {
                    if (mapP.OrderDetailInfo.OrderType == ClientSideV2.Views.OrderDetailInfo.OrderDetailType.InProgress)
                    {
                        await mapP.HideDetailInfo();
                    }
                    if (mapP.OrderDetailInfo.OrderType == ClientSideV2.Views.OrderDetailInfo.OrderDetailType.BeforeCommit)
                    {
                        mapP.OrderDetailInfo.UpdateInfo(mapP.OrderDetailInfo.Car, ClientSideV2.Views.OrderDetailInfo.OrderDetailType.NewOrder);
                    }

                    return true;
                }

                bool closeApp = await mainP.DisplayAlert("", "system-closeapp".Translate(), "dialog-yes".Translate(), "dialog-no".Translate());
                // Answering yes returns false, so the back press goes on to close the app.
                return !closeApp;
            }
            else if (mainP?.Detail is ClientSideV2.NavigationPage)
            {
                var navP = mainP.Detail as ClientSideV2.NavigationPage;
                navP.Pop();
                return true;
            }
            // Other detail page types leave the back press unhandled.
            return false;
        }

    }
}
