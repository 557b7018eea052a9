/*
 * Editor subclass with no members of its own, usable wherever an Editor is.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    public class RoundedCornerEditor : Editor
    {
    }
}
