/*
 * Hosts the ExtendedDatePicker declared in this control's XAML and exposes it through
 * PickerControl.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SelriVio.Client.ExtendedControls
{
    public partial class DateTimeWithPicker : StackLayout
    {
        public DateTimeWithPicker()
        {
            InitializeComponent();
            // This runs after InitializeComponent so that PickerCtrl already exists.
            PickerControl.HeightRequest = 20;
        }

        public ExtendedDatePicker PickerControl
        {
            get
            {
                return PickerCtrl;
            }
            set
            {
                PickerCtrl = value;
            }
        }
    }
}
