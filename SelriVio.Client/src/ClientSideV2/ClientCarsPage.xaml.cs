/*
 * Shows the active client's cars as a horizontal carousel of icons, with the selected car's name,
 * number and fuel type in labels below. SetCars builds one CarGrid per car from
 * MFData.ActiveClient.Cars; scrolling, tapping or pressing an icon selects a car through
 * SetCarInfo and CarTapped, which share curCar, curCarGrid and carWasTapped. A long press adds a
 * border and a delete cross, and a second tap on the selected car opens the edit page. OnAppearing
 * reads blockOnAppearing and updateOnAppearing, which other code sets, to choose between a full
 * rebuild, scrolling to the newest car, or just restoring the scroll position. The fill button
 * hands the selected car to the map page to start an order.
 */
using static SelriVio.Client.ClientSide.Helper.Interfaces;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Client.IHelpers.GoogleAnalHelper;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientCarsPage : TrackedPage, INavigationPage
    {
        public override string Tag => "Страница ТС клиента";
        
        /// <summary>
        /// Set from MFData.ActiveClient.Cars, so it is the same list object, and removals made
        /// through MFData are visible here.
        /// </summary>
        List<Car> Cars;
        public Car curCar;
        bool locationChoosen;

        /// <summary>
        /// Set by both constructors, so it points at the most recently constructed page.
        /// </summary>
        public static ClientCarsPage Instance;
        
        /// <summary>
        /// Sizes are fractions of the screen width, computed once per page. For a width of 400:
        /// spacing is 120 / 2 = 60, icon 160, underline 100 and side offset 120. Every icon after
        /// the first therefore starts 220 further along, and the scroll math below depends on this.
        /// </summary>
        int CarIconsSpacing { get; set; } = (int)(StaticDeviceInfo.Width * 0.3) / 2;
        int CarIconsSize { get; set; } = (int)(StaticDeviceInfo.Width * 0.4);
        int CarUnderlineSize { get; set; } = (int)(StaticDeviceInfo.Width * 0.25);
        int ScrollViewSideOffset { get; set; } = (int)(StaticDeviceInfo.Width * 0.3);

        public ClientCarsPage()
        {
            Instance = this;
            InitializeComponent();
            // Initialize uses the named controls, so it must run after InitializeComponent has
            // created them.
            Initialize();
            locationChoosen = false;
        }

        public ClientCarsPage(bool _locationChoosen)
        {
            Instance = this;
            InitializeComponent();
            Initialize();
            locationChoosen = _locationChoosen;
        }

        /// <summary>
        /// Also stores the car as curCar, so the later check in CarTapped compares against whatever
        /// was last shown, including a car chosen by scrolling.
        /// </summary>
        public void SetCarInfo(Car car)
        {
            lbFuelType.Text = car.FuelType?.Name;
            lbCarNumber.Text = car.Number;
            lbCarName.Text = car.CarNameOrModelName;
            imgActive.WidthRequest = CarUnderlineSize;
            curCar = car;
        }

        public void SetCars()
        {
            Cars = MFData.ActiveClient.Cars;
            // A null list gives a null comparison, which is false, so the empty-state label shows
            // for both null and empty lists.
            slCars.IsVisible = Cars?.Count > 0;
            lbEmpty.IsVisible = !slCars.IsVisible;
            if (Cars == null)
                return;
            // Rebuilding from scratch drops old grids and their handlers. The spacer grid added at
            // the end is rebuilt too.
            slCarsIco.Children.Clear();

            // One recognizer is shared by every grid. On iOS it gets no Tapped handler, so
            // selection there comes only from the images' Press events.
            var gestureCarTapped = new TapGestureRecognizer();
            if (Device.RuntimePlatform != Device.iOS)
            {
                gestureCarTapped.Tapped += new System.EventHandler((object sender, System.EventArgs e) =>
                {
                    CarTapped(sender, e, true);
                });
            }

            for (int i = 0; i < Cars.Count; i++)
            {
                var car = Cars[i];
                // Index records the car's position in Cars at build time. CarLongTapped and
                // CarTapped use it for deletion and scroll offsets.
                var grid = new CarGrid
                {
                    WidthRequest = CarIconsSize,
                    HeightRequest = CarIconsSize,
                    Index = i,
                    Car = car,
                    Margin = new Thickness(i == 0 ? 0 : CarIconsSpacing, 0, 0, 0),
                };

                var img = new CarImage
                {
                    Source = "CarImage",
                    HeightRequest = CarIconsSize,
                    Margin = new Thickness(3),
                    ImageType = CarImage.Type.Icon,
                    Aspect = Aspect.AspectFill
                };
                // Without a photo the bundled placeholder named in Source stays.
                if (car.Photo != null)
                {
                    img.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(car.Photo));
                }

                // The mask is stacked over the photo in the same grid cell, and it also raises
                // Press and LongPress, so both layers are wired below.
                var maskImg = new CarImage
                {
                    Source = "CarImageMask.png",
                    ImageType = CarImage.Type.Icon,
                    Aspect = Aspect.AspectFill
                };
                grid.Children.Add(img);
                grid.Children.Add(maskImg);
                grid.GestureRecognizers.Add(gestureCarTapped);
                slCarsIco.Children.Add(grid);

                img.LongPress += Image_LongPress;
                img.Press += Image_Press;
                maskImg.LongPress += Image_LongPress;
                maskImg.Press += Image_Press;
            }

            // The trailing spacer lets the last icon scroll as far as the start position.
            slCarsIco.Children.Add(new Grid { WidthRequest = ScrollViewSideOffset });
            // slCarUnderline is never cleared the way slCarsIco is, so its spacer is added once.
            if (slCarUnderline.Children.Count < 2)
                slCarUnderline.Children.Add(new Grid { WidthRequest = ScrollViewSideOffset });
            slCarsIco.Margin = new Thickness(ScrollViewSideOffset, 0, 0, 0);
            // Example with a width of 400: 120 + 100 / 3 = 153.
            slCarUnderline.Margin = new Thickness(ScrollViewSideOffset + CarUnderlineSize / 3, 0, 0, 0);
            slCarsIco.Spacing = 0;

            if (Cars?.Count > 0)
                SetCarInfo(Cars[0]);
        }

        private void Image_LongPress(LongPressImage image)
        {
            // Organisation mode offers no delete.
            if (MFService.IsOrg)
                return;
            var carGridTapped = image.Parent as CarGrid;
            // Finds the grid that holds the same Car instance as the pressed image's parent,
            // normally that parent itself.
            var carGrid = slCarsIco.Children.FirstOrDefault(x => (x as CarGrid).Car == carGridTapped.Car);
            // longTapped forces the select branch, so a long press on the current car refreshes it
            // instead of opening the edit page.
            CarTapped(carGrid, null, true, true);
            CarLongTapped(carGrid);
        }

        private void Image_Press(LongPressImage image)
        {
            var carGridTapped = image.Parent as CarGrid;
            var carGrid = slCarsIco.Children.FirstOrDefault(x => (x as CarGrid).Car == carGridTapped.Car);
            CarTapped(carGrid, null, true);
        }

        private void CarLongTapped(object sender)
        {
            var carGrid = sender as CarGrid;
            if (carGrid == null)
                return;

            // Captured now, so the cross deletes the car at this position even if Cars changes
            // later.
            var idx = carGrid.Index;
            carGrid.Children.Add(new CarImage
            {
                Source = "YellBorderAuto2x",
                HeightRequest = CarIconsSize,
                Margin = new Thickness(6, 3, 3, 3),
                ImageType = CarImage.Type.Border
            });

            var crossImg = new CarImage
            {
                Source = "Close1x",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(-CarIconsSize * 0.3, CarIconsSize * 0.3, 0, 0),
                ImageType = CarImage.Type.X
            };

            carGrid.Children.Add(crossImg);

            var crossTap = new TapGestureRecognizer();

            // Deletion is started from the cross image's Press event.
            crossImg.Press += (sender2) =>
            {
                DeleteCarTapped(Cars[idx]);
            };

            crossImg.GestureRecognizers.Add(crossTap);

            // Leaves the border and cross only on this grid.
            CleatCirclesImage(carGrid);
        }

        /// <summary>
        /// Removes the Border and X overlays from every other grid and leaves the photo and mask.
        /// The spacer grid has no children, so nothing is removed from it.
        /// </summary>
        private void CleatCirclesImage(Grid grid)
        {
            foreach (Grid gridCur in slCarsIco.Children)
            {
                if (gridCur != grid)
                {
                    var ch = gridCur.Children.FirstOrDefault(x => (x as CarImage).ImageType == CarImage.Type.Border);
                    if (ch != null)
                        gridCur.Children.Remove(ch);
                    ch = gridCur.Children.FirstOrDefault(x => (x as CarImage).ImageType == CarImage.Type.X);
                    if (ch != null)
                        gridCur.Children.Remove(ch);
                }
            }
        }

        /// <summary>
        /// The selection is always written to ActiveClient.ActiveCar. A tap on a different car, or
        /// any long press, selects it and scrolls to it; a plain tap on the car already selected
        /// opens the edit page instead.
        /// </summary>
        private async void CarTapped(object sender, EventArgs e, bool animated = false, bool longTapped = false)
        {
            curCarGrid = null;
            curCarGrid = sender as CarGrid;
            if (curCarGrid == null)
                return;
            MFData.ActiveClient.ActiveCar = curCarGrid.Car;
            var idx = curCarGrid.Index;
            CleatCirclesImage(curCarGrid);

            // The non-short-circuit | evaluates both sides; neither has side effects.
            if (curCar != curCarGrid.Car | longTapped)
            {
                curCar = curCarGrid.Car;
                SetCarInfo(curCar);

                if (animated)
                {
                    // Holds off SvCarIcons_Scrolled while the animation runs, so the intermediate
                    // offsets don't overwrite the labels.
                    carWasTapped = true;
                    if (idx == 0)
                        await svCarIcons.ScrollToAsync(0, 0, true);
                    else
                        await svCarIcons.ScrollToAsync(CarIconsSpacing + CarIconsSpacing * (idx - 1) + CarIconsSize * idx, 0, true);
                }
                carWasTapped = false;
            }
            else
            {
                if (MFService.IsOrg)
                    return;
                App.NavPage.Title = "addcar-changecar".Translate();
                App.NavPage.Push(new AddCarPage(curCar));
                App.NavPage.HideRightButton();
            }
        }

        CarGrid curCarGrid;
        bool carWasTapped;

        /// <summary>
        /// Runs only when the current car has a photo and a grid has been tapped. It then reloads
        /// each grid's first child, the photo image added first in SetCars, from the client's car
        /// with the same Id.
        /// </summary>
        public void UpdateCarsImage()
        {
            if (curCar?.Photo != null)
                if (curCarGrid != null)
                    foreach (var grid in slCarsIco.Children)
                    {
                        try
                        {
                            if (grid is CarGrid)
                            {
                                var carGrid = grid as CarGrid;
                                var img = carGrid.Children[0] as CarImage;
                                var photo = MFData.ActiveClient.Cars.FirstOrDefault(x => x.Id == carGrid.Car.Id)?.Photo;
                                if (photo != null)
                                    img.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(photo));
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure on one grid is reported to analytics, and the loop goes on
                            // with the rest.
                            GoogleAnalyticsHelper.SendException("ClientCarsPage:UpdateCarImage " + e.Message);
                        }
                    }
        }

        private async void DeleteCarTapped(Car car)
        {
            if (car == null || MFService.IsOrg)
                return;
            if (!await Application.Current.MainPage.DisplayAlert("dialog-confirmation".Translate(), "addcar-deletecar".Translate(), "dialog-yes".Translate(), "dialog-cancel".Translate()))
                return;
            // The last car cannot be removed. The check comes after the confirmation dialog.
            if (MFData.ActiveClient.Cars.Count == 1)
            {
                await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), "addcar-cantdeletelastcar".Translate(), "dialog-ok".Translate());
                return;
            }
            if (MFData.ActiveClient.Cars != null)
                for (int i = 0; i < MFData.ActiveClient.Cars.Count; i++)
                {
                    if (MFData.ActiveClient.Cars[i].Id == car.Id)
                        MFData.ActiveClient.Cars.RemoveAt(i);
                }
            // The removal is saved before the UI is rebuilt.
            MFData.SaveAppData();
            var child = slCarsIco.Children.FirstOrDefault(x => (x as CarGrid)?.Car?.Id == car.Id);

            if (child != null)
            {
                slCarsIco.Children.Remove(child);

                // SetCars rebuilds all grids, so their Index values match the shortened list
                // again. The first car then becomes active, and the view scrolls back to the start
                // without animation.
                SetCars();
                MFData.ActiveClient.ActiveCar = Cars[0];
                await svCarIcons.ScrollToAsync(0, 0, false);
            }
        }

        public async void OnAppearing()
        {
            App.NavPage.ShowMenuButton();
            App.NavPage.Title = "addcar-yourcars".Translate();
            if (!MFService.IsOrg)
            {
                App.NavPage.ShowRightButton("addcar-addnew".Translate());
                App.NavPage.RightButtonTapped += NavigationPage_RightButtonTapped;
            }
            // blockOnAppearing with updateOnAppearing rebuilds the list and jumps to the car with
            // the highest Id, then returns early. blockOnAppearing alone skips the rebuild but
            // still restores the position below.
            if (blockOnAppearing)
            {
                if (updateOnAppearing)
                {
                    Cars = MFData.ActiveClient.Cars;
                    SetCars();
                    updateOnAppearing = false;
                    blockOnAppearing = false;
                    // Finds the position of the car with the largest Id, using the same offset
                    // formula as CarTapped.
                    var idx0 = Cars.FindIndex(x => x.Id == Cars.Max(y=> y.Id));
                    if (idx0 == 0)
                        await svCarIcons.ScrollToAsync(0, 0, false);
                    else
                        await svCarIcons.ScrollToAsync(CarIconsSpacing + CarIconsSpacing * (idx0 - 1) + CarIconsSize * idx0, 0, false);
                    return;
                }
            }
            else
            {
                base.OnAppearing();
                SetCars();
            }

            // After an 800 ms delay off the UI thread, scrolls back to ActiveClient.ActiveCar. The
            // scroll itself is marshalled to the main thread.
            Task.Run(async () =>
            {
                await Task.Delay(800);
                if (Cars == null)
                    return;
                curCar = MFData.ActiveClient.ActiveCar;
                // If no car matches, FindIndex returns -1 and the carousel goes to the start.
                var idx = Cars.FindIndex(x => x.Id == curCar?.Id);

                if (idx <= 0)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        svCarIcons.ScrollToAsync(0, 0, false);
                    });
                else
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        svCarIcons.ScrollToAsync(CarIconsSpacing + CarIconsSpacing * (idx - 1) + CarIconsSize * idx, 0, true);
                    });
            });
            // Cleared so the next appearance does a full rebuild unless a caller sets the flag
            // again.
            blockOnAppearing = false;
        }

        private void Initialize()
        {
            svCarIcons.Scrolled += SvCarIcons_Scrolled;
            btnFillCar.Clicked += BtnFillCar_Clicked;

            // The carousel height is 30% of the screen height. On iOS the fill button gets a fixed
            // height of 50.
            svCarIcons.HeightRequest = StaticDeviceInfo.Height * 0.30;
            btnFillCar.WidthRequest = StaticDeviceInfo.Width * 0.7;
            if (Device.RuntimePlatform == Device.iOS)
                btnFillCar.HeightRequest = 50;
            lbFuelTypeCaption.Text = "fueltype-caption".Translate();
            lbCarNumberCaption.Text = "car-number".Translate();
            btnFillCar.Text = "order-fill".Translate();
            lbEmpty.Text = "order-needaddcar".Translate();
        }

        /// <summary>
        /// Public so other pages can set them before this page reappears; OnAppearing reads and
        /// clears them.
        /// </summary>
        public bool blockOnAppearing;
        public bool updateOnAppearing;

        private void SvCarIcons_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (carWasTapped)
                return;
            // Adds half an icon width, so the selection switches halfway between icons. Example
            // with width 400: ScrollX 140 gives (140 + 80) / 220 = 1.
            var idx = (int)(e.ScrollX + CarIconsSize / 2) / (CarIconsSize + CarIconsSpacing);
            // The guard keeps overscroll past either end from indexing outside Cars.
            if (idx < Cars.Count && idx >= 0)
                SetCarInfo(Cars[idx]);
        }

        private void BtnFillCar_Clicked(object sender, EventArgs e)
        {
            // Map animation is turned off before MainPage is replaced with one hosting the shared
            // map page. Then an order for curCar starts, passing along the location flag given to
            // the constructor.
            App.Instance.mapPage.Map.Animated = false;
            Application.Current.MainPage = new MainPage(App.Instance.mapPage);
            App.Instance.mapPage.CreateNewOrder(curCar, locationChoosen);
        }

        private void NavigationPage_RightButtonTapped()
        {
            if (MFService.IsOrg)
                return;
            App.NavPage.Title = "addcar-addnew".Translate();
            App.NavPage.Push(new AddCarPage(AddCarPage.PageType.AddCar));
            App.NavPage.HideRightButton();
        }

        /// <summary>
        /// ImageType tells the photo and mask icons apart from the Border and X overlays, so
        /// CleatCirclesImage can remove only the overlays.
        /// </summary>
        internal class CarImage : LongPressImage
        {
            public Type ImageType { get; set; }

            public enum Type
            {
                Border,
                Icon,
                X
            }
        }
        internal class CarGrid : Grid
        {
            public int Index { get; set; }
            public Car Car { get; set; }
        }
    }
}
