using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    /// <summary>
    /// A Picker with inner padding whose text the platform renderer centres.
    /// </summary>
    public class CenterPicker : Picker
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(CenterPicker), default(Thickness));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
    }
}
