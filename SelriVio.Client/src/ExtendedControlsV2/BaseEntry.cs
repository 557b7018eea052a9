using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControlsV2
{
    /// <summary>
    /// An Entry with inner padding; the platform renderer applies it.
    /// </summary>
    public class BaseEntry : Entry
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(BaseEntry), default(Thickness));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
    }
}
