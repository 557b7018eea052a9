/*
 * A Button subtype with an empty constructor and no added members.
 */
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class NotNativeButton : Button
    {
        public NotNativeButton()
        {
        }
    }
}
