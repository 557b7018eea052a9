/*
 * Subclasses ExtendedLabel without adding any members or behaviour of its own.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    public class UnderlineLabel : ExtendedLabel
    {
    }
}
