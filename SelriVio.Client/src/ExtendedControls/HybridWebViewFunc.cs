/*
 * Enumerates hybrid web view functions, numbered 0 through 2 in order.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    public enum HybridWebViewFunc
    {
        YandexMap,
        Payment,
        ThreeDS        
    }
}
