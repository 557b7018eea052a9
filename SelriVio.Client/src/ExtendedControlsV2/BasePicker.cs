using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControlsV2
{
    /// <summary>
    /// A Picker with inner padding; HasTitle tells the renderer to show the title instead of a
    /// selection.
    /// </summary>
    public class BasePicker : Picker
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(BasePicker), default(Thickness));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public bool HasTitle { get; set; }
    }
}
