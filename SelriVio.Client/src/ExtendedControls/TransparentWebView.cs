/*
 * WebView subclass with no members of its own, usable wherever a WebView is.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    public class TransparentWebView : WebView
    {
    }
}
