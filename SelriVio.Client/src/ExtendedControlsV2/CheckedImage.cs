/*
 * An internal Image subtype carrying a plain, non-bindable IsChecked flag.
 */
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    class CheckedImage : Image
    {
        public CheckedImage()
        {
        }

        public bool IsChecked { get; set; }
    }
}
