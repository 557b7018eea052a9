/*
 * An entry type that adds only a settable DesiredColor value.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    public class DisabledEntry : RoundedCornerEntry
    {
        public Color DesiredColor { get; set; }
    }
}
