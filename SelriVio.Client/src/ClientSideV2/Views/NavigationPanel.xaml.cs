/*
 * Exposes the title, hamburger and right-side image and label of a XAML-compiled header bar so
 * hosting pages can set them, and shifts the layout down on iOS.
 */
namespace SelriVio.Client.ClientSideV2.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationPanel : ContentView
    {
        public Label Title => this.lbTitle;

        public Image Hamburger => this.imgHamburger;

        public Image RightImageButton => this.imgRight;

        public Label RightLabelButton => this.lbRight;

        public NavigationPanel ()
		{
			InitializeComponent ();

            // This runs after InitializeComponent because mainGrid and lbRight exist only once the
            // XAML has loaded; other platforms keep the margins set in the XAML.
            if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                this.mainGrid.Margin = new Thickness(0, 17, 0, 0);

                // This offset adds to the grid's 17-unit shift, so lbRight ends up 19 units below
                // the top.
                this.lbRight.Margin = new Thickness(0, 2, 0, 0);
            }
        }
	}
}
