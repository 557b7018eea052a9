/*
 * Keeps a stack of content pages inside one page: the navigation bar sits in the top row of the
 * grid, and only the newest page's Content is shown in row 1. Push and Pop go through AddPage and
 * RemovePage, which change the stack, the shown content and the left button's icon together. That
 * one left button acts as Back while the back flag is set, and otherwise toggles the main page's
 * menu if the menu flag is set. Popping the last page replaces the application's main page with a
 * new MainPage built around the app's map page.
 */
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationPage : ContentPage
    {
        public event Action RightButtonTapped;

        /// <summary>
        /// These flags record what the shared left button does. Back is checked first, so it wins
        /// when both are set.
        /// </summary>
        bool IsBackButtonVisible = false;
        bool IsMenuButtonVisible = false;

        List<ContentPage> pages;
        Views.NavigationPanel navigationBar;

        /// <summary>
        /// Returns the first page added (the root), not the one on top, or null if the stack is
        /// empty.
        /// </summary>
        public Page CurrentPage => this.pages?.FirstOrDefault();

        public NavigationPage(ContentPage page, bool withMenu = false)
        {
            InitializeComponent();
            Initialize(page, withMenu);
        }

        string _Title;
        public string Title
        {
            get => this._Title;
            set
            {
                this._Title = value;
                // Needs navigationBar, which the constructor creates before anything can set this
                // property.
                this.navigationBar.Title.Text = value;
            }
        }

        #region Init

        void Initialize(ContentPage page, bool withMenu)
        {
            pages = new List<ContentPage>();
            navigationBar = new Views.NavigationPanel();
            if(Device.RuntimePlatform.Equals(Device.iOS))
            {
                // On iOS the bar's row is made 80 units tall.
                rdBar.Height = 80;
            }
            // The bar is added before the first page, so the page content can take child index 1
            // in AddPage.
            grid.Children.Add(navigationBar);

            AddPage(page);

            var leftTapped = new TapGestureRecognizer();
            leftTapped.Tapped += LeftButtonTapped;
            navigationBar.Hamburger.GestureRecognizers.Add(leftTapped);

            if (withMenu == true)
            {
                ShowMenuButton();
            }
        }

        #endregion

        #region User buttons handling
        /// <summary>
        /// Текущей страницей может быть только та что последняя добавленная
        /// </summary>
        private void LeftButtonTapped(object sender, EventArgs e)
        {
            if (IsBackButtonVisible == true)
            {
                RemovePage();
            }
            else
            {
                if (IsMenuButtonVisible == true)
                {
                    var page = MainPage.Instance;
                    page.IsPresented = !MainPage.Instance.IsPresented;
                }
            }
        }

        #endregion

        #region Publics

        public void Pop()
        {
            RemovePage();
        }

        public void Push(ContentPage page)
        {
            AddPage(page);
        }

        public void ShowMenuButton()
        {
            this.navigationBar.Hamburger.Source = "HamburgerMap";
            this.IsMenuButtonVisible = true;
        }

        public void ShowBackButton()
        {
            this.navigationBar.Hamburger.Source = "ArrowLeft1x";
            this.IsBackButtonVisible = true;
        }

        public void HideBackButton()
        {
            // Hiding Back brings the menu icon back if the menu was enabled, or clears the image
            // otherwise.
            this.navigationBar.Hamburger.Source = IsMenuButtonVisible ? "HamburgerMap" : "";
            IsBackButtonVisible = false;
        }

        public void ShowRightButton(string caption = null, string image = null)
        {
            // A new recognizer is attached on each call. Either button only raises
            // RightButtonTapped.
            var rightButtonTapped = new TapGestureRecognizer();
            rightButtonTapped.Tapped += (sender, e) => RightButtonTapped?.Invoke();
            // If both arguments are given, the image is used and the caption is ignored.
            if (image != null)
            {
                this.navigationBar.RightImageButton.Source = image;
                this.navigationBar.RightImageButton.GestureRecognizers.Add(rightButtonTapped);
            }
            else if (caption != null)
            {
                this.navigationBar.RightLabelButton.Text = caption;
                this.navigationBar.RightLabelButton.GestureRecognizers.Add(rightButtonTapped);
                this.navigationBar.RightLabelButton.IsVisible = true;
            }

        }

        public void HideRightButton()
        {
            this.navigationBar.RightImageButton.Source = null;
            this.navigationBar.RightLabelButton.Text = null;
        }
        #endregion

        #region Pages

        void AddPage(ContentPage page)
        {
            if (pages.Count > 0)
            {
                // A page of the same type as the top page is not pushed again. For example,
                // pushing a second ClientCarsPage over one does nothing.
                if (pages.Last()?.GetType() == page.GetType())
                {
                    return;
                }
            }
            pages.Add(page);
            // This is checked before the content is placed. More than one child means earlier
            // content is already shown, so the new page is not the first.
            if (grid.Children.Count > 1)
                ShowBackButton();

            if (grid.Children.Count == 1)
            {
                grid.Children.Add(page.Content);
            }
            else grid.Children[1] = page.Content;

            Grid.SetRow(grid.Children[1], 1);
            if (page is ITracked) ((ITracked)page).Opened(null);
        }

        void RemovePage()
        {
            var currentPage = pages.Last();
            pages.Remove(currentPage);

            if (pages.Count == 0)
            {
                // The map page is detached from its current parent before it is wrapped in a new
                // MainPage, which gives it a new parent.
                App.Instance.mapPage.Parent = null;
                App.Instance.mapPage.blockDetaiInfo = App.Instance.mapPage.OrderDetailInfo.IsOpen;
                Application.Current.MainPage = new MainPage(App.Instance.mapPage);
                return;
            }
            else if (pages.Count == 1)
            {
                // With one page left there is nothing to go back to, so the icon goes back to the
                // menu or to blank.
                HideBackButton();
            }


            grid.Children[1] = pages.Last().Content;
            Grid.SetRow(grid.Children[1], 1);

            ForceAppearing();
        }

        void ForceAppearing()
        {
            // Only the content of the page shown after a pop is placed in the grid, so the page's
            // own appearing lifecycle does not run. ClientCarsPage gets its OnAppearing called by
            // hand to make up for this.
            if (pages.Last().GetType() == typeof(ClientCarsPage))
            {
                var page = ((ClientCarsPage)pages.Last());
                page.OnAppearing();
            }
        }

        #endregion
    }
}
