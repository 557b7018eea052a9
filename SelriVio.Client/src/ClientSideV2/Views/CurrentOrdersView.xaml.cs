/*
 * Shows the client's current orders as a side panel on the map page. The panel holds a swipeable
 * list of orders, with one dot per order marking the visible one. Tapping the badge or grid
 * toggles the panel between a 15-unit strip at the right edge and 90% of the screen width, and
 * IsOpen tracks which state it is in. UpdateInfo rebuilds both the list and the dots, and swiping
 * calls UpdateDots through IndexChanged.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SelriVio.Client.ClientSide.Pages.ClientPages.Models;
using SelriVio.Client.ClientSideV2.Popups;
using SelriVio.Client.ExtendedControls;
using SelriVio.Core;
using static SelriVio.Core.Client;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Client.ExtendedControlsV2;

namespace SelriVio.Client.ClientSideV2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentOrdersView : SelriVio.Client.IHelpers.GoogleAnalHelper.TrackedView
    {
		public override string Tag => $"Окно текущих заказов";

		/// <summary>
		/// True while the panel is expanded; imgBage_Tapped reads it to choose a direction and then
		/// inverts it.
		/// </summary>
		public bool IsOpen = false;

		public bool IsInfoOpen = false;

        public double OrderElementWidth { get; set; }

        public double OrderContentWidth { get; set; }

        public ICommand InfoTappedCommand { get; set; }

		public double HeaderElementWidth { get; set; } = 40;

        public string BoosterTimeLeft;

		MapPage ParentPage;

        ObservableCollection<OrderView> Orders;

        public CurrentOrdersView(MapPage parent)
        {
            InitializeComponent();

            this.Initialize();

			ParentPage = parent;
        }

        private void Initialize()
        {
            this.WidthRequest = 15;
            this.HeightRequest = 200;

            // Sizes follow the screen width: a 400-wide screen gives 345 here, then 345 - 60 - 85
            // = 200 for the content.
            OrderElementWidth = StaticDeviceInfo.Width * 0.9 - 15;

            OrderContentWidth = OrderElementWidth - 60 - 85;

            if (Device.RuntimePlatform == Device.iOS)
            {
                HeaderElementWidth = 35;
            }

			 var tapGestureRecognizer = new TapGestureRecognizer();
             tapGestureRecognizer.Tapped += imgBage_Tapped;

			// The two targets share one recognizer, and on platforms other than Android only
			// testGrid reacts to taps.
			if (Device.RuntimePlatform == Device.Android)
				imgBage.GestureRecognizers.Add(tapGestureRecognizer);

            testGrid.GestureRecognizers.Add(tapGestureRecognizer);

            InfoTappedCommand = new Command(arg => InfoImage_Tapped((OrderView)arg));

            this.svContent.IndexChanged += UpdateDots;
		}

		/// <summary>
		/// IsOpen is set before the toggle call, so the toggle takes its collapse branch and the
		/// panel ends visible, folded to its strip, with IsOpen false.
		/// </summary>
		public async void Show()
		{
            this.IsVisible = true;
            IsOpen = true;

			UpdateInfo();

			await Task.Delay(150);

            imgBage_Tapped(null, null);
        }

        public void Hide()
        {    
            this.IsVisible = false;
            IsOpen = false;
            this.WidthRequest = 15;
        }

		async void InfoImage_Tapped(OrderView order)
		{
            var popup = new OrderDetailInfoPopup(order, this);
			await Navigation.PushPopupAsync(popup);
		}

        void imgBage_Tapped(object sender, EventArgs e)
        {
            if(!IsOpen)
            {
                this.WidthRequest = StaticDeviceInfo.Width * 0.9;
                // X is the screen width minus the new width, which pins the right edge to the
                // screen edge: on a 400-wide screen the panel is 360 wide at X 40.
                this.LayoutTo(new Rectangle(StaticDeviceInfo.Width - this.WidthRequest, this.Y, this.WidthRequest, this.Height), 250, Easing.CubicOut);
                Opened(null);
            }
            else
            {
                this.WidthRequest = 15;
                // Keeps the current width but moves X to 15 from the right edge, so the panel
                // slides off screen and leaves a 15-unit strip.
                this.LayoutTo(new Rectangle(StaticDeviceInfo.Width - 15, this.Y, this.Width, this.Height), 250, Easing.CubicIn);
            }
            IsOpen = !IsOpen;
        }

		public void UpdateInfo()
		{
            var model = new OrdersListViewModel(MFData.ActiveClient.Orders, true);
            Orders = model.Orders;

            // A null or empty order list hides the panel and leaves the carousel and dots as they
            // were.
            this.IsVisible = Orders?.Count > 0;

            if (!this.IsVisible) return;                     

            svContent.ItemsSource = null;
			svContent.ItemsSource = Orders;

            this.slDots.Children.Clear();

            foreach(OrderView order in Orders)
            {
                // One dot per order, so each dot's index matches the carousel index.
                this.slDots.Children.Add(new DotImage{Source = "GrayDot", Margin= Device.RuntimePlatform == Device.iOS? new Thickness(5): new Thickness(0)});
            }

            UpdateDots(0);
		}

        public async void UpdateDots(int selectedIdx)
        {
            // Only the dot at selectedIdx turns green, and an index out of range leaves every dot
            // gray.
            for (int i = 0; i < this.slDots.Children.Count; i++)
            {
                (this.slDots.Children[i] as DotImage).Source = i == selectedIdx ? "GreenDot" :"GrayDot";
            }
            await Task.Delay(50);
            if(ParentPage != null && Orders != null)
            {
                int total = Orders.Count;
                int idx = selectedIdx;
            }
        }

        public class DotImage : Image
        {
            public DotType Type { get; set; }

            public enum DotType
            {
                Gray,
                Green
            }
        }
	}

}
