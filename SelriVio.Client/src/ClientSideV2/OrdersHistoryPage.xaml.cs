/*
 * Shows the active client's order history in a list view, with an empty-state label when there are
 * no orders. The constructor builds the XAML and applies iOS-specific styling. OnAppearing
 * rebuilds the list from the client's current orders on each appearance, sizes it to its rows and
 * rewires the tap handler, which clears the selection shortly after a tap.
 */
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using static SelriVio.Client.ClientSide.Helper.Interfaces;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using SelriVio.Client.ClientSide.Pages.ClientPages.Models;
using SelriVio.Core;
using static SelriVio.Core.StringExtension;
using System;

namespace SelriVio.Client.ClientSideV2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrdersHistoryPage : TrackedPage, INavigationPage
	{
		public override string Tag => "Страница истории заказов";

        public double CarNameFontSize { get; set; } = 14;

        public double CellGridRowSpacing { get; set; } = 5;

        public Thickness CellGridMargin { get; set; } = new Thickness(0, 10, 0, 0);

        public Thickness PriceLabelMargin { get; set; } = new Thickness(0, -3, 10, 0);

        public OrdersHistoryPage()
		{
			InitializeComponent();
            // Must run after InitializeComponent, because it sets properties on listView and
            // lbEmpty, which are created there.
            Initialize();
		}

        private void Initialize()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                listView.BackgroundColor = Color.Transparent;
                CarNameFontSize = 14.5;
                PriceLabelMargin = new Thickness(0, 0, 10, 0);
            }
            lbEmpty.Text = "history-empty".Translate();
        }

        public void OnAppearing()
        {
            var listModel = new OrdersListViewModel(MFData.ActiveClient.Orders, false);

            lbEmpty.IsVisible = (listModel.Orders?.Count ?? 0) == 0;

            var source = listModel.Orders;

            listView.ItemsSource = source;
            // Each row gets a fixed 90 units, so three orders give a height of 270 and no orders
            // give 0.
            listView.HeightRequest = 90 * (source?.Count ?? 0);
            // Removing the handler before adding it keeps a single subscription when the page
            // appears more than once.
            listView.ItemTapped -= ListView_ItemTapped;
            listView.ItemTapped += ListView_ItemTapped;

            base.OnAppearing();
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // After a 200 ms pause the selection is cleared, so no row stays selected.
            await Task.Delay(200);
            listView.SelectedItem = null;
        }
    }

}
