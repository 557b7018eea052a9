/*
 * Builds the side menu of a master-detail layout: it shows the active client's name, avatar and
 * discount level, fills the menu list and handles the avatar tap and the quit button. The
 * constructor stores itself in a static field, wires the quit handler and calls
 * UpdateTranslations, which rebuilds the menu items and the header from translated strings. Menu
 * contents and header values come from static state in MFData and MFService, so UpdateTranslations
 * or UpdateInfo must be called again after that state changes. Quitting clears the login date,
 * resets MapPage flags, swaps the application root to the registration flow and then closes the
 * session.
 */
using System;
using System.Collections.ObjectModel;
using SelriVio.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        /// <summary>
        /// Set by each constructor call, so it refers to the most recently created page; nothing
        /// here clears it.
        /// </summary>
        private static MasterPage instance;

        public ListView ListView { get { return listView; } }

        public static MasterPage Instance { get { return instance; } }

        /// <summary>
        /// One collection is kept for the page's life; GetMenuItems clears and refills it, and the
        /// bound ListView follows through collection change notifications.
        /// </summary>
        private ObservableCollection<MasterPageItem> masterPageItems = new ObservableCollection<MasterPageItem>();

        public MasterPage()
        {
            // Assigned before InitializeComponent, so Instance is already set while the XAML
            // loads.
            instance = this;
            InitializeComponent();
            // Initialize uses btnQuit, which exists only after InitializeComponent has run, so
            // this order is required.
            Initialize();
        }

        private void Initialize()
        {
	        if (Device.RuntimePlatform == Device.iOS)
	        {
		        btnQuit.Margin = new Thickness(0, 10, 0, 10);
	        }
	        btnQuit.Clicked += BtnQuit_Clicked;
            UpdateTranslations();
        }

        public void UpdateTranslations()
        {
            GetMenuItems();
            listView.ItemsSource = masterPageItems;
            UpdateInfo();
            btnQuit.Text = "menu-exit".Translate();
        }

        /// <summary>
        /// If the detail already shows SettingsPage, only the menu is closed; otherwise a new
        /// MainPage wrapping a fresh settings NavigationPage becomes the application root.
        /// </summary>
        void AvatarTapped(object sender, EventArgs e)
        {
            var mainPage = Application.Current.MainPage as MainPage;
            if (mainPage == null)
                return;

            // A detail that is not a NavigationPage yields null here, which counts as not showing
            // settings and takes the rebuild branch.
            if (!((mainPage.Detail as NavigationPage)?.CurrentPage is SettingsPage))
            {
                App.NavPage = new NavigationPage(new SettingsPage(), true)
                {
                    Title = "settings-title".Translate(),
                };
                Application.Current.MainPage = new MainPage(App.NavPage);
            }
            else
            {
                mainPage.IsPresented = false;
            }
        }

        public void UpdateInfo()
        {
            // With no active client the header labels keep whatever they showed before.
            if (MFData.ActiveClient == null)
                return;

            SetUserAvatar();

            lbFio.Text = MFData.ActiveClient.FIO;

            // Discounts below 1 leave lbDiscount unchanged; values above 4 get no level name, so 5
            // produces a text starting with " - ".
            if (MFData.ActiveClient?.Discount >= 1)
            {
                var text = "";

                switch (MFData.ActiveClient.Discount)
                {
                    case 1: text += "discount-bronze".Translate(); break;
                    case 2: text += "discount-silver".Translate(); break;
                    case 3: text += "discount-gold".Translate(); break;
                    case 4: text += "discount-platinum".Translate(); break;
                }

                // For Discount 2 the label reads the silver text, a dash, the discount text and
                // "2%".
                lbDiscount.Text = $"{text} - {"discount".Translate()} {MFData.ActiveClient.Discount}%";
            }
        }

        public void SetUserAvatar()
        {
            if (MFData.ActiveClient?.Photo != null)
            {
                var data = MFData.ActiveClient.Photo;

                // The factory creates a new MemoryStream over the same byte array each time the
                // image source is opened.
                imgAvatar.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(data));
            }
            else
            {
                // The string converts implicitly to a file image source, used when there is no
                // photo.
                imgAvatar.Source = "UserIco.png";
            }

            imgAvatar.Aspect = Aspect.AspectFill;
        }

        void BtnQuit_Clicked(object sender, EventArgs e)
        {
            if (MainPage.Instance != null)
                MainPage.Instance.IsPresented = false;

            // DateTime.MinValue marks the client as not logged in.
            MFData.ActiveClient.LogInDate = DateTime.MinValue;

            MapPage.LocationTimerActive = false;
            MapPage.RefreshOrdersTimerActive = false;
            // These static flags are read by MapPage, so the next map page starts its timers and
            // setup anew.
            MapPage.FirstTimeCreate = true;
            App.NavPage = new NavigationPage(new RegistrationPage1()
            {
                Title = "registration-title".Translate()
            }, false)
            {
                Title = "registration-title".Translate()
            };

            // Replaces the whole root, so the master-detail page and this menu are dropped.
            Application.Current.MainPage = App.NavPage;

            // The session is closed only after the UI has switched to registration.
            MFService.CloseSession();
        }

        /// <summary>
        /// Items are added in display order; organisation accounts, where MFService.IsOrg is true,
        /// get no payment-cards or settings entry.
        /// </summary>
        private void GetMenuItems()
        {
            masterPageItems.Clear();

		    masterPageItems.Add(new MasterPageItem()
		    {
			    Title = "mainpage-title".Translate(),
			    TargetType = typeof(MainPage),
			    ItemType = MenuItemType.Page
		    });

            masterPageItems.Add(new MasterPageItem()
            {
                Title = "menu-mycars".Translate(),
                TargetType = typeof(ClientCarsPage),
                ItemType = MenuItemType.Page
            });

            if (!MFService.IsOrg)
                masterPageItems.Add(new MasterPageItem()
                {
                    Title = "menu-mycards".Translate(),
                    IconSource = "", 
                    ItemType = MenuItemType.PaymentCards,
                    TargetType = typeof(PaymentCardsPage)
                });

            masterPageItems.Add(new MasterPageItem()
            {
                Title = "menu-fuelprices".Translate(),
                TargetType = typeof(FuelsPricePage),
                ItemType = MenuItemType.Page
            });

            masterPageItems.Add(new MasterPageItem()
            {
                Title = "menu-history".Translate(),
                TargetType = typeof(OrdersHistoryPage),
                ItemType = MenuItemType.Page
            });

            masterPageItems.Add(new MasterPageItem()
            {
                Title = "menu-mapareas".Translate(),
                TargetType = typeof(MapAreasPage),
                ItemType = MenuItemType.Page
            });

            if (!MFService.IsOrg)
                masterPageItems.Add(new MasterPageItem()
                {
                    Title = "settings-title".Translate(),
                    TargetType = typeof(SettingsPage),
                    ItemType = MenuItemType.Page
                });

            // Share and Help have no page type, so typeof(object) is set and the handler must
            // distinguish them by ItemType.
            masterPageItems.Add(new MasterPageItem()
            {
                Title = "menu-share".Translate(),
                TargetType = typeof(object),
                ItemType = MenuItemType.Share
            });

            masterPageItems.Add(new MasterPageItem()
            {
                Title = "menu-help".Translate(),
                TargetType = typeof(object),
                ItemType = MenuItemType.Help
            });

            masterPageItems.Add(new MasterPageItem()
            {
                Title = "menu-support".Translate(),
                TargetType = typeof(SupportPage),
                ItemType = MenuItemType.Page
            });

            masterPageItems.Add(new MasterPageItem()
            {
                Title = "menu-about".Translate(),
                TargetType = typeof(AboutPage),
                ItemType = MenuItemType.Page
            });
        }
    }
}
