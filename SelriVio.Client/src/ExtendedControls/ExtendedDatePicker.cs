/*
 * A DatePicker subtype that adds no members of its own.
 */
using Xamarin.Forms;


namespace SelriVio.Client.ExtendedControls
{
    public class ExtendedDatePicker : DatePicker
    {
    }
}
