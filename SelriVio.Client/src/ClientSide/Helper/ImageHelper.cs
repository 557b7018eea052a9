/*
 * Declares an empty ImageHelper class with no members.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Helper
{
    public class ImageHelper
    {
    }
}
