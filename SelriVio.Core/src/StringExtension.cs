/*
 * Looks up UI text by key and parses numbers in a way that does not depend on the device's
 * culture.
 */
using System.Globalization;

namespace SelriVio.Core
{
    public static class StringExtension
    {
        /// <summary>
        /// The loaded translation, else the default text, else the key itself.
        /// </summary>
        public static string Translate(this string key)
        {
            if (key == null)
                return null;

            string text;
            // A key found with a null text returns null instead of falling through to the
            // defaults.
            if (MFData.Translations?.Items != null && MFData.Translations.Items.TryGetValue(key, out text))
                return text;

            if (MFData.DefaultTranslations != null && MFData.DefaultTranslations.TryGetValue(key, out text))
                return text;

            return key;
        }

        public static double GetDouble(this string value, double defaultValue)
        {
            double result;
            // "3.5" gives 3.5 on any device; "3,5", null or empty give defaultValue.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }
    }
}
