/*
 * A Label subtype that adds no members of its own.
 */
using Xamarin.Forms;


namespace SelriVio.Client.ExtendedControls
{
    public class ExtendedLabel : Label
    {
    }
}
