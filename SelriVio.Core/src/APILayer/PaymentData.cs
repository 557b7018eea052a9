/*
 * A plain container of payment settings: every property is a settable string with no checks or
 * defaults.
 */
namespace SelriVio.Core.APILayer
{
    public class PaymentData
    {
        public string ShopId { get; set; }
        public string Secret { get; set; }
        public string Description { get; set; }
        public string Currency { get; set; }
        public string ReturnUrl { get; set; }
    }
}
