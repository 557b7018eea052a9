/*
 * Hosts the side menu and the detail area, and switches the detail page when a menu item is
 * picked. The constructor puts a MasterPage on the master side and wires its list's ItemSelected
 * to OnItemSelected. It shows the passed page as the detail and stores itself in the static
 * Instance. OnItemSelected tracks the shown page in currPage and acts on the item's ItemType: it
 * opens a page, shares, opens help, or rebuilds the whole main page around the payment cards page.
 */
using System;
using System.Threading.Tasks;
using static SelriVio.Client.ClientSide.Helper.Interfaces;
using SelriVio.Client.ClientSideV2.Views;
using SelriVio.Client.IHelpers;
using SelriVio.Core;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSideV2
{
	public class MainPage : MasterDetailPage
	{
		public MasterPage masterPage;
		public static MainPage Instance;
		ContentPage currPage;

		public MainPage(Page newPage = null)
		{
			MasterBehavior = MasterBehavior.SplitOnLandscape;
			IsGestureEnabled = true;

			masterPage = new MasterPage();
			masterPage.ListView.ItemSelected += OnItemSelected;

			masterPage.Parent = null;
			Master = masterPage;

			newPage.Parent = null;
			Detail = newPage;

			Instance = this;
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as MasterPageItem;
			if (item != null)
			{
				// Picking the page type already shown only hides the menu.
				if (currPage?.GetType() == item.TargetType) {
					IsPresented = false;
					return;
				}
				await Task.Delay(10);
				OrderDetailInfo.Instance?.CloseView();
				if (item.ItemType == MenuItemType.Page)
				{ 
					if (item.TargetType != null)
					{
						if (item.TargetType == typeof(MainPage))
						{
							App.Instance.mapPage.Parent = null; //For clear problem with Invalid operation: The element already has a parent. You must remove this element from the current parent before setting a new parent.
							App.Instance.mapPage.Map.Animated = false;
							Detail = App.Instance.mapPage;
							currPage = App.Instance.mapPage;
							App.Instance.mapPage.Opened(null);
						}
						else
						{
							// Any other target type is created through its parameterless
							// constructor and cast to ContentPage. It is then wrapped in a new
							// NavigationPage that is also stored in App.NavPage.
							var page = (ContentPage)Activator.CreateInstance(item.TargetType);
							currPage = page;
							page.Title = item.Title;
							App.NavPage = new NavigationPage(page, true) { Title = item.Title };
							// OnAppearing is called directly on pages that implement
							// INavigationPage.
							if(page is INavigationPage navPage)
								navPage.OnAppearing();
							if(page is IHelpers.GoogleAnalHelper.ITracked gaPage)
								gaPage.Opened(" из меню");
							Detail = App.NavPage;
						}
					}
				}
				else if (item.ItemType == MenuItemType.Share)
				{
					DependencyService.Get<IShare>().ShareUrl("share-title".Translate(), "share-text".Translate(), "share-link".Translate());
				}
				else if(item.ItemType == MenuItemType.Help)
				{
					if (!MFService.IsOrg)
						Device.OpenUri(new Uri("https://sellezo.example/help.html"));
				}
				else if(item.ItemType == MenuItemType.PaymentCards)
				{
					// Replaces Application.Current.MainPage with a new MainPage, whose constructor
					// overwrites Instance. currPage is not set on this path.
					App.NavPage = new NavigationPage(new PaymentCardsPage(), true) { Title = "mycards-title".Translate()};
					Application.Current.MainPage = new MainPage(App.NavPage);
				}

				// Clearing the selection lets the same item raise ItemSelected again later.
				masterPage.ListView.SelectedItem = null;
				IsPresented = false;
			}
		}
	}
}
