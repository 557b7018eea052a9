/*
 * A ViewCell that adds a bindable HighlightOnClick flag, true by default, so bindings and styles
 * can set it; the wrapper property reads and writes it through GetValue and SetValue.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControlsV2
{
    public class CustomCellview : ViewCell
    {
        public readonly static BindableProperty HighlightOnClickProperty= BindableProperty.Create("HighlightOnClick", typeof(bool), typeof(CustomCellview), true);

        public bool HighlightOnClick
        {
            get { return (bool)GetValue(HighlightOnClickProperty); }
            set { SetValue(HighlightOnClickProperty, value); }
        }
    }
}
