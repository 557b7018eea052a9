/*
 * Holds app-wide static settings and the payment shop data, which UpdateShopInfo can overwrite
 * field by field from a dynamic object.
 */
using SQLite;
using SelriVio.Core.APILayer;
using Xamarin.Forms;
using SelriVio.Core.Helpers;

namespace SelriVio.Core
{
    public static class Data 
    {
        public static string AboutUrl = "http://fuelapp.example/about";
        public static string SupportPhone = "+7 800 000-00-00";
        /// <summary>
        /// The doubled braces in the interpolated Description leave a literal {0} in the text,
        /// ready for a later format call to fill.
        /// </summary>
        public static PaymentData YandexPaymentData = new PaymentData()
        {
            ShopId = "YOUR_SHOP_ID",
            Secret = "YOUR_SHOP_SECRET",
            Description = $"Оплата заказа №{{0}}, ONLINE заправка https://www.fuelapp.example",
            ReturnUrl = "https://www.fuelapp.example",
            Currency = "RUB"
        };

        public static void UpdateShopInfo(dynamic info)
        {
            if(info == null)
                return;

            // Exceptions are swallowed, so fields assigned before a failing one keep their new
            // values.
            try
            {
                // A null result for a key keeps the current value, so only supplied fields change.
                YandexPaymentData.ShopId = info["ShopId"] ?? Data.YandexPaymentData.ShopId;
                YandexPaymentData.Secret = info["Secret"] ?? Data.YandexPaymentData.Secret;
                YandexPaymentData.ReturnUrl = info["ReturnUrl"] ?? Data.YandexPaymentData.ReturnUrl;
                YandexPaymentData.Currency = info["Currency"] ?? Data.YandexPaymentData.Currency;
                YandexPaymentData.Description = info["Description"] ?? Data.YandexPaymentData.Description;
            }
            catch
            {
            }
        }
    }
}
