/*
 * Stores the chosen app language and country as strings under fixed keys in the cross-platform
 * settings store. Both read an empty string when nothing has been saved.
 */
using Plugin.Settings.Abstractions;

using SelriVio.Core.Helper;
using SelriVio.Core.Common;     // Settings

namespace SelriVio.Core.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// Unlike the Common Settings class, this does not check IsSupported, so it relies on the
        /// plugin being available.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return Plugin.Settings.CrossSettings.Current;
            }
        }

        #region Setting Constants

        private const string AppLangKey = "app_lang";
        /// <summary>
        /// The empty-string default that both getters return for an unset key.
        /// </summary>
        private static readonly string SettingsDefault = string.Empty;

        private const string AppCountryKey = "app_country";

        #endregion


        public static string AppLang
        {
            get
            {
                return AppSettings.GetValueOrDefault(AppLangKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(AppLangKey, value);
            }
        }

        public static string AppCountry
        {
            get
            {
                return AppSettings.GetValueOrDefault(AppCountryKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(AppCountryKey, value);
            }
        }

    }
}
