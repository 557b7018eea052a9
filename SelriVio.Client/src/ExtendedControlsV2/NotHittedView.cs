/*
 * Two empty subtypes: NotHittedGrid derives from StackLayout rather than Grid, and NotHittedView
 * derives from View.
 */
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class NotHittedGrid : StackLayout
    {
        public NotHittedGrid()
        {
        }
    }

    public class NotHittedView : View
    {
        public NotHittedView()
        {
        }
    }
}
