/*
 * Small shared helpers: a translation key, a singleton that looks keys up through Translate, and a
 * URL builder.
 */
namespace SelriVio.Core.SharedResources
{
    public static class XamarinTranslationKeys
    {
        public const string ERROR = "dialog-error";
    }

    public class LocalzationHelper
    {
        public static LocalzationHelper Instance { get; } = new LocalzationHelper();

        public string GetLocalizedStringByKey(string key)
        {
            return key.Translate();
        }
    }
}

namespace SelriVio.Core.SharedResources.Helpers.UrlHelpers
{
    public static class UrlHelper
    {
        public static string GenerateUrl(string path, string hostName, string query)
        {
            // Plain concatenation with no separators added, so GenerateUrl("/api/cards", "H",
            // "?q") gives "H/api/cards?q"; a null part counts as empty.
            return hostName + path + query;
        }
    }
}

namespace SelriVio.Core.SharedResources.MobileServicesModels
{
    /// <summary>
    /// A saved card as the data processor lists it.
    /// </summary>
    public class PaymentCardResponse
    {
    }
}
