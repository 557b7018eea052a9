using SelriVio.Core;

namespace SelriVio.Client.ServerSide
{
    /// <summary>
    /// Addresses the card processor returns to after a 3-D Secure check.
    /// </summary>
    public static class MFPayOnline
    {
        public const string PAYMENT_URL_OK = MFService.CLIENT_3DS_RETURN_URL;
        public const string PAYMENT_URL_FAIL = MFService.CLIENT_3DS_CANCEL_URL;
    }
}
