/*
 * A ScrollView subtype that adds no members beyond an empty constructor.
 */
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class CustomScrollView : ScrollView
    {
        public CustomScrollView()
        {
        }
    }
}
