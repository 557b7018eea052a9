/*
 * An Editor subtype with a WithoutBorders flag that defaults to true.
 */
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class BaseEditor : Editor
    {
        public bool WithoutBorders { get; set; } = true;
    }
}
