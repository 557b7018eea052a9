/*
 * Hosts a compiled-XAML picker inside a stack layout and gives it a 20-unit left indent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ExtendedControlsV2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickerWithImage : StackLayout
	{
		public PickerWithImage ()
		{
			InitializeComponent ();

			// This must follow InitializeComponent, because that call assigns PickerCtrl.
			PickerCtrl.Padding = new Thickness(20,0,0,0);
		}

		public BasePicker PickerControl
		{
			get { return PickerCtrl; }
			set { PickerCtrl = value; }
		}
	}
}
