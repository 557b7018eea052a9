namespace SelriVio.Client.ClientSideV2.Popups
{
	using Rg.Plugins.Popup.Pages; 
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderDetailInfoPopup : PopupPage
	{
		public OrderDetailInfoPopup()
		{
			InitializeComponent();
			// Overrides the XAML BoldGrayColor on the status label; must follow
			// InitializeComponent, which creates it.
			lbOrderStatus.TextColor = Color.FromRgb(66, 133, 244);
		}
	}
}
