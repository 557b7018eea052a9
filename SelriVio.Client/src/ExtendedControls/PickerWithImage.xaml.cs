/*
 * Wraps a XAML picker in a stack layout, greys its text by selection state and sizes the picker
 * and its grid together.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ExtendedControls
{

    public partial class PickerWithImage : StackLayout
    {
        public PickerWithImage()
        {
            InitializeComponent();

            PickerCtrl.SelectedIndexChanged += PickerCtrl_SelectedIndexChanged;
            PickerCtrl.Padding = new Thickness(20, 0, 40, 0);
        }

        private void PickerCtrl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen, giving the lighter placeholder grey;
            // both colour keys must exist in the application resources.
            if (PickerControl.SelectedIndex >= 0)
                PickerCtrl.TextColor = (Color)Application.Current.Resources["MediumGrayColor"];
            else
                PickerCtrl.TextColor = (Color)Application.Current.Resources["LigthGrayColor"]; ;
        }

        public CenterPicker PickerControl
        {
            get { return PickerCtrl; }
            set { PickerCtrl = value; }
        }

        /// <summary>
        /// The grid and the picker get the same width so the picker fills its container.
        /// </summary>
        public void UpdateLayout(double width)
        {
            this.ForceLayout();
            grid.WidthRequest = width;
            PickerCtrl.WidthRequest = width;
               
        }
    }
}
