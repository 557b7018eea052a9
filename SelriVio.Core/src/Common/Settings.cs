/*
 * Keeps one app-state object in the cross-platform settings store as a single JSON string. The
 * static AppState instance is built when Settings is first used, and its constructor loads any
 * saved JSON into it. Save writes every public property back under the same "AppState" key. When
 * the settings plugin is unsupported, load and save both do nothing. Any JSON error is swallowed,
 * so the state keeps its current values.
 */
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;

using SelriVio.Core.BusinessLayer.ObjectModel;


namespace SelriVio.Core.Common
{
    static public class Settings
    {
        public static ISettings AppSettings
        {
            get
            {
                // Returns null where the plugin is unsupported, and both Load and Save test for
                // that null before using it.
                if (Plugin.Settings.CrossSettings.IsSupported)
                    return Plugin.Settings.CrossSettings.Current;

                return null;
            }
        }

        public static readonly AppState AppState = new AppState();
    }

    // В класе должны быть только сериализуемые объекты и тогда можно будет делать сохранение состояния без указания имён свойств.
    public class AppState
    {
        public AppState()
        {
            Load();
        }

        public void Load()
        {
            ISettings appSettings = Settings.AppSettings;
            if (appSettings == null)
                return;

            var savedPropsString = appSettings.GetValueOrDefault("AppState", null);

            try
            {
                // PopulateObject overwrites only the properties present in the saved JSON, so a
                // property missing from it keeps its default.
                if (savedPropsString != null)
                    JsonConvert.PopulateObject(savedPropsString, this);
            }
            catch (Exception)
            {
            }
        }

        public void Save()
        {
            ISettings appSettings = Settings.AppSettings;
            if (appSettings == null)
                return;

            try
            {
                // Serializes the whole object, so every public property below becomes part of the
                // stored string.
                var json = JsonConvert.SerializeObject(this);
                appSettings.AddOrUpdateValue("AppState", json);
            }
            catch (Exception)
            {
            }
        }

        public DateTime LastActivityDate { get; set; }
        public DateTime LastLoginDate { get; set; }
        public string LastPhoneNumber { get; set; }

        public long ActiveClientId { get; set; }

        public string PageName { get; set; }
        public GeoLocation CarLocation { get; set; }

        #region Order

        public Order Order { get; set; }
        #endregion
        public bool HasAnchorCard { get; set; }
        public bool PushRegistered { get; set; }
        public bool PushRequested { get; set; }

        public DateTime CalcRouteTime { get; set; }

        public int GlobalId { get; set; }
        public bool IsOrg { get; set; }
        public string Pwd { get; set; }
        public string BoosterCarId { get; set; }
        public int ClientActiveCarId { get; set; }
    }
}
