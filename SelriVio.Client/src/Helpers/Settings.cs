/*
 * Keeps the ShowMapAreas flag in Plugin.Settings as the text of a bool, reading true when nothing
 * has been saved.
 */
using Plugin.Settings;

namespace SelriVio.Client.Helpers
{
    /// <summary>
    /// The client's own settings in the platform key-value store.
    /// </summary>
    public static class Settings
    {
        private const string ShowMapAreasKey = "show_map_areas";

        public static bool ShowMapAreas
        {
            get
            {
                // bool.ToString gives "True" or "False", and the ordinal comparison makes any
                // other stored text read as false.
                return CrossSettings.Current.GetValueOrDefault(ShowMapAreasKey, bool.TrueString) == bool.TrueString;
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(ShowMapAreasKey, value.ToString());
            }
        }
    }
}
