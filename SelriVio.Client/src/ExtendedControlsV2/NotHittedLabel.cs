/*
 * A Label subtype that adds no members; its constructor only runs the base constructor.
 */
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class NotHittedLabel : Label
    {
        public NotHittedLabel()
        {
        }
    }
}
