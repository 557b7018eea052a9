/*
 * Lets the user create a new car or edit an existing one through category, brand, model, color and
 * fuel pickers, number and tank-volume entries and an optional photo, and saves the result in the
 * active client's car list. The constructors set the page type, fill the pickers and attach change
 * handlers that all lead to IsAcceptButtonEnable, which records form completeness as the add
 * button's opacity. BtnAdd_Clicked runs that check again, tests the tank volume against the chosen
 * fuel's limits, builds or updates the Car, saves through MFData.SaveAppData and, on success, pops
 * the page and refreshes ClientCarsPage. A picked photo is held as a byte array and written to the
 * car only when it is saved.
 */
using SelriVio.Client.ClientSide.Helper;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.Helpers;
using SelriVio.Client.IHelpers;
using SelriVio.Core;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCarPage : IHelpers.GoogleAnalHelper.TrackedPage
    {
        /// <summary>
        /// Last media file the user picked; SetNewPhoto copies its stream into carPhotoArray, and
        /// only that array reaches the car.
        /// </summary>
        MediaFile carPhoto;
        /// <summary>
        /// Photo bytes waiting to be written to the car on save; it stays null until a photo is
        /// picked, so an edited car keeps its old photo otherwise.
        /// </summary>
        byte[] carPhotoArray;
        /// <summary>
        /// Chooses the Tag text and which save branch BtnAdd_Clicked runs.
        /// </summary>
        PageType Type;
        /// <summary>
        /// Car being edited in ChangeCar mode; in AddCar mode it is null until BtnAdd_Clicked
        /// creates the new car.
        /// </summary>
        Car currentCar = null;
        /// <summary>
        /// Registration and Autorization only change the tracking Tag; for them BtnAdd_Clicked
        /// validates the form but neither adds nor changes a car.
        /// </summary>
        public enum PageType
        {
            Registration,
            Autorization,
            AddCar,
            ChangeCar
        }

        #region GA Tracked Page implementation
        #region Implementation


        /// <summary>
        /// Name reported for page tracking, chosen by page type; a value outside the enum gives
        /// null.
        /// </summary>
        public override string Tag
        {
            get
            {
                switch (Type)
                {
                    case PageType.Registration:
                        return "Страница регистрации";
                    case PageType.Autorization:
                        return "Страница авторизации";
                    case PageType.AddCar:
                        return "Страница добавления ТС";
                    case PageType.ChangeCar:
                        return "Страница изменения ТС";
                    default:
                        return null;
                }


            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Brand, color and fuel lists are read once when the page is built; FillComboboxes adds
        /// their names in list order, so a picker index equals a list index, which SetContent
        /// relies on when it uses FindIndex.
        /// </summary>
        private List<CarBrand> CarBrands = MFData.GetCarBrands();
        /// <summary>
        /// Starts empty and is replaced by the selected brand's models in
        /// CarBrandCB_SelectedIndexChanged, so model lookups work only after a brand with models
        /// has been chosen.
        /// </summary>
        private List<CarModel> CarModels = new List<CarModel>();
        private List<CarColor> CarColors = MFData.GetCarColors();
        private List<FuelType> FuelTypes = MFData.GetFuelTypes();
        private List<int> TankVolume = new List<int>();

        /// <summary>
        /// Constructor for a new car: Initialize sets texts and the click handler, FillComboboxes
        /// loads picker items, then SetContentSettings attaches change handlers; Cars is created
        /// when null so the add branch can append to it.
        /// </summary>
        public AddCarPage(PageType type = PageType.Registration)
        {
            Type = type;
            InitializeComponent();
            Initialize();
            FillComboboxes();
            if (MFData.ActiveClient.Cars == null)
            {
                MFData.ActiveClient.Cars = new List<Car>();
            }
            SetContentSettings();
        }
        /// <summary>
        /// Edit constructor: ChangeCar is set before SetContent, which reads it to preload the
        /// car's values, and the cars page's blockOnAppearing flag is raised as the save branches
        /// also do.
        /// </summary>
        public AddCarPage(Car car)
        {
            Type = PageType.ChangeCar;
            currentCar = car;
            InitializeComponent();
            Initialize();
            FillComboboxes();
            SetContentSettings();
            ClientCarsPage.Instance.blockOnAppearing = true;
        }
        private void SetContentSettings()
        {
            SetContent();
        }
        /// <summary>
        /// Starts with the button dimmed and the model picker disabled. The generic handlers are
        /// subscribed before the kind and brand handlers, so on one event the completeness check
        /// runs first, and the specific handler then checks again after resetting the dependent
        /// pickers.
        /// </summary>
        private void SetContent()
        {
            btnAdd.Opacity = 0.7;
            pkrModel.PickerControl.IsEnabled = false;

            tbCarNumber.TextChanged += TbCarNumber_TextChanged;

            pkrKind.PickerControl.SelectedIndexChanged += PickerControl_SelectedIndexChanged;
            pkrBrand.PickerControl.SelectedIndexChanged += PickerControl_SelectedIndexChanged;
            pkrColor.PickerControl.SelectedIndexChanged += PickerControl_SelectedIndexChanged;
            pkrFuel.PickerControl.SelectedIndexChanged += PickerControl_SelectedIndexChanged;
            tbTankVolume.TextChanged += TbCarNumber_TextChanged;


            pkrKind.PickerControl.SelectedIndexChanged += CarKindCB_SelectedIndexChanged;
            pkrBrand.PickerControl.SelectedIndexChanged += CarBrandCB_SelectedIndexChanged;
            tbTankVolume.TextChanged += CarHelper.TankVolume_Changed;

            // One recognizer is shared by the photo and its mask, so tapping either opens media
            // selection.
            var carImg_Tap = new TapGestureRecognizer();
            carImg_Tap.Tapped += ImageButton_Clicked;
            imgCar.GestureRecognizers.Add(carImg_Tap);
            imgCarMask.GestureRecognizers.Add(carImg_Tap);

            // Setting the pickers here fires the handlers attached above, so button state and
            // visibility are recomputed as each value is preloaded.
            if (Type == PageType.ChangeCar)
            {
                if (currentCar.Photo != null)
                {
                    imgCar.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(currentCar.Photo));
                }
                else
                {
                    imgCar.Source = "CarImage";
                }

                // A null CarKind maps to -1, no selection, and HasTitle then shows the placeholder
                // title.
                pkrKind.PickerControl.SelectedIndex = currentCar.CarKind ?? -1;
                pkrKind.PickerControl.HasTitle = pkrKind.PickerControl.SelectedIndex == -1;

                // Setting the brand fires CarBrandCB_SelectedIndexChanged, which loads that
                // brand's models into CarModels and selects the first; the model line below must
                // come after this so it can override that choice. FindIndex gives -1 when no brand
                // matches.
                pkrBrand.PickerControl.SelectedIndex = CarBrands.FindIndex(x => x.Id == currentCar.Model?.BrandId);
                pkrBrand.PickerControl.HasTitle = pkrBrand.PickerControl.SelectedIndex < 0;
                // Brand and model apply only to the first kind, index 0; other kinds hide both.
                pkrBrand.IsVisible = currentCar.CarKind == 0;

                pkrModel.PickerControl.SelectedIndex = CarModels.FindIndex(x => x.Id == currentCar.Model?.Id);
                pkrModel.PickerControl.HasTitle = pkrModel.PickerControl.SelectedIndex < 0;
                pkrModel.IsVisible = currentCar.CarKind == 0;

                pkrColor.PickerControl.SelectedIndex = CarColors.FindIndex(x => x.Id == currentCar.Color?.Id);
                pkrColor.PickerControl.HasTitle = pkrColor.PickerControl.SelectedIndex < 0;

                pkrFuel.PickerControl.SelectedIndex = FuelTypes.FindIndex(x => x.Id == currentCar.FuelType?.Id);
                pkrFuel.PickerControl.HasTitle = pkrFuel.PickerControl.SelectedIndex < 0;

                btnAdd.Text = "addcar-save".Translate();
                tbCarNumber.Text = currentCar.Number;
                // A tank volume of zero or less shows an empty field rather than 0.
                tbTankVolume.Text = currentCar.TankVolume > 0 ? $"{currentCar.TankVolume}" : "";
            }
        }
        /// <summary>
        /// Picking any kind but the first clears brand and model, which in turn disables the model
        /// picker through the brand handler, so a saved car of that kind gets a null Model.
        /// </summary>
        private void CarKindCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pkrKind.PickerControl.SelectedIndex != 0)
            {
                pkrBrand.PickerControl.SelectedIndex = -1;
                pkrModel.PickerControl.SelectedIndex = -1;
            }

            pkrBrand.IsVisible = pkrKind.PickerControl.SelectedIndex == 0;
            pkrBrand.PickerControl.HasTitle = pkrBrand.PickerControl.SelectedIndex < 0;
            pkrModel.IsVisible = pkrKind.PickerControl.SelectedIndex == 0;
            pkrModel.PickerControl.HasTitle = pkrModel.PickerControl.SelectedIndex < 0;

            IsAcceptButtonEnable();
        }
        /// <summary>
        /// Rebuilds the model picker from the chosen brand. The brand is found by display name, so
        /// duplicate names resolve to the first match; a brand with a null Models list leaves the
        /// picker empty and its enabled state unchanged.
        /// </summary>
        private void CarBrandCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pkrBrand.PickerControl.SelectedIndex == -1)
            {
                pkrModel.PickerControl.SelectedIndex = -1;
                pkrModel.PickerControl.IsEnabled = false;
                IsAcceptButtonEnable();
                return;
            }
            // CarModels keeps the previous brand's list when the new brand has no Models list.
            pkrModel.PickerControl.Items.Clear();
            var carBrand = (CarBrands.Where(x => x.Name == pkrBrand.PickerControl.Items[pkrBrand.PickerControl.SelectedIndex]).FirstOrDefault());
            if (carBrand?.Models != null)
            {
                CarModels = carBrand.Models;
                for (int i = 0; i < carBrand.Models.Count; ++i)
                {
                    pkrModel.PickerControl.Items.Add(carBrand.Models[i].Name);
                }
                // Selecting the first model means a brand with models is enough to meet the model
                // requirement in IsAcceptButtonEnable.
                if (CarModels.Count > 0)
                {
                    pkrModel.PickerControl.SelectedIndex = 0;
                }
                pkrModel.PickerControl.IsEnabled = true;
            }
            IsAcceptButtonEnable();
        }

        private void TbCarNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsAcceptButtonEnable();
        }
        private void PickerControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            IsAcceptButtonEnable();
        }

        /// <summary>
        /// The button width is 70% of the device width, for example 252 on a 360-wide screen; iOS
        /// also gets a fixed height of 50.
        /// </summary>
        void Initialize()
        {
            btnAdd.WidthRequest = StaticDeviceInfo.Width * 0.7;
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnAdd.HeightRequest = 50;
            }

            btnAdd.Text = "addcar-addnew".Translate();
            tbTankVolume.Placeholder = "addcar-tankvolume".Translate();
            tbCarNumber.Placeholder = "car-number".Translate();

            pkrKind.PickerControl.Title = "addcar-selectcategory".Translate();
            pkrBrand.PickerControl.Title = "addcar-selectbrand".Translate();
            pkrModel.PickerControl.Title = "addcar-selectmodel".Translate();
            pkrColor.PickerControl.Title = "addcar-selectcolor".Translate();
            pkrFuel.PickerControl.Title = "addcar-selectfueltype".Translate();
            btnAdd.Clicked += BtnAdd_Clicked;

        }
        /// <summary>
        /// The early return keeps a second call from adding the items again.
        /// </summary>
        async Task FillComboboxes()
        {
            if (pkrKind.PickerControl.Items.Count > 0)
            {
                return;
            }

            // Kind index 0 is the auto kind, the only one that needs brand and model in
            // IsAcceptButtonEnable and the visibility rules.
            pkrKind.PickerControl.Items.Add(Car.CAR_KIND_AUTO);
            pkrKind.PickerControl.Items.Add(Car.CAR_KIND_MOTO);
            pkrKind.PickerControl.Items.Add(Car.CAR_KIND_BOAT);

            for (int i = 0; i < CarBrands.Count; i++)
            {
                pkrBrand.PickerControl.Items.Add(CarBrands[i].Name.ToString());
            }

            for (int i = 0; i < CarColors.Count; i++)
            {
                pkrColor.PickerControl.Items.Add(CarColors[i].Name.ToString());
            }
            if (currentCar?.FuelType != null)
            {
                pkrFuel.PickerControl.Title = currentCar.FuelType.Name;
            }
            // When the map page has a car location, the fuel list and payment types are fetched
            // from the service before the fuel picker is filled, with the test log cleared before
            // and shown after each call.
            if (App.Instance.mapPage?.CarLocation != null)
            {
                App.ClearTestLog();
                await MFService.RefreshFuelList(App.Instance.mapPage.CarLocation.Latitude, App.Instance.mapPage.CarLocation.Longitude);
                await App.ShowTestLog(Application.Current.MainPage);
                App.ClearTestLog();
                await MFService.GetPaymentTypes();
                await App.ShowTestLog(Application.Current.MainPage);
            }
            for (int i = 0; i < FuelTypes.Count; i++)
            {
                pkrFuel.PickerControl.Items.Add(FuelTypes[i].Name.ToString());
            }
            // Preselects the edited car's fuel; when no fuel matches, FindIndex gives -1 and the
            // title stays visible.
            pkrFuel.PickerControl.SelectedIndex = FuelTypes.FindIndex(x => x.Id == currentCar?.FuelType?.Id);
            if (pkrFuel.PickerControl.SelectedIndex == -1)
            {
                pkrFuel.PickerControl.HasTitle = true;
            }
            else
            {
                pkrFuel.PickerControl.HasTitle = false;
            }
        }
        /// <summary>
        /// Records completeness as opacity: 1 when ready, 0.7 otherwise, and BtnAdd_Clicked reads
        /// that value back, so opacity serves as the enabled flag. Any kind after the first needs
        /// color, fuel, tank volume and number; the first kind also needs brand and model. For
        /// example, kind 0 with brand 2 and model -1 stays at 0.7. The photo is not required.
        /// </summary>
        private void IsAcceptButtonEnable()
        {
            if ((pkrKind.PickerControl.SelectedIndex > 0)
                || (pkrKind.PickerControl.SelectedIndex == 0
                && pkrBrand.PickerControl.SelectedIndex >= 0
                && pkrModel.PickerControl.SelectedIndex >= 0
               ))
            {
                if (pkrColor.PickerControl.SelectedIndex >= 0
                    && pkrFuel.PickerControl.SelectedIndex >= 0
                    && tbTankVolume.Text?.Length > 0
                    && tbCarNumber.Text?.Length > 0
                    )
                {
                    btnAdd.Opacity = 1;
                    return;
                }
            }
            btnAdd.Opacity = 0.7;
        }
        async void BtnAdd_Clicked(object sender, EventArgs e)
        {
            // Running the check again makes the opacity test reflect the current field values.
            IsAcceptButtonEnable();
            if (btnAdd.Opacity < 1)
            {
                await Application.Current.MainPage.DisplayAlert("", "msg-emptyparams".Translate(), "dialog-ok".Translate());
                return;
            }

            // The fuel is looked up by display name; when none matches, the default limits from
            // FuelType apply.
            FuelType selectedFuel = FuelTypes.FirstOrDefault(x => x.Name == pkrFuel.PickerControl.Items[pkrFuel.PickerControl.SelectedIndex]);
            decimal minFuelQuantity = selectedFuel?.MinQuantity ?? FuelType.MIN_QUANTITY;
            decimal maxFuelQuantity = selectedFuel?.MaxQuantity ?? FuelType.MAX_QUANTITY;
            // Text that does not parse leaves tank at 0. With limits 10 to 100, for example, "5"
            // or "abc" is rejected and "50" passes.
            int.TryParse(tbTankVolume.Text, out int tank);
            if (tank < minFuelQuantity || tank > maxFuelQuantity)
            {
                // The localized format receives the minimum, the maximum and the volume unit as
                // its three arguments.
                await Application.Current.MainPage.DisplayAlert("", string.Format("addcar-tankvolumeinterval".Translate(), minFuelQuantity, maxFuelQuantity, MFData.FuelVolumeItem), "dialog-ok".Translate());
                return;
            }
            // The cars page flags are set before saving, whatever the outcome; only AddCar also
            // sets updateOnAppearing.
            if (Type == PageType.AddCar)
            {
                ClientCarsPage.Instance.blockOnAppearing = true;
                ClientCarsPage.Instance.updateOnAppearing = true;
            }
            if (Type == PageType.ChangeCar)
            {
                ClientCarsPage.Instance.blockOnAppearing = true;

            }
            if (Type == PageType.AddCar)
            {
                // CarKind stores the picker index directly, and Model stays null when no model is
                // selected.
                currentCar = new Car
                {
                    CarKind = pkrKind.PickerControl.SelectedIndex,
                    Model = pkrModel.PickerControl.SelectedIndex < 0 ? null : CarModels.FirstOrDefault(x => x.Name == pkrModel.PickerControl.Items[pkrModel.PickerControl.SelectedIndex]),
                    FuelType = FuelTypes.FirstOrDefault(x => x.Name == pkrFuel.PickerControl.Items[pkrFuel.PickerControl.SelectedIndex]),
                    Number = tbCarNumber.Text,
                    Color = CarColors.FirstOrDefault(x => x.Name == pkrColor.PickerControl.Items[pkrColor.PickerControl.SelectedIndex]),
                    TankVolume = tank
                };
                // The car is added before saving so SaveAppData writes it, and it is removed again
                // if saving returns an error.
                MFData.ActiveClient.Cars.Add(currentCar);
                try
                {
                    if (carPhotoArray != null)
                    {
                        currentCar.Photo = carPhotoArray;
                    }
                }
                catch (Exception ex)
                {
                    GoogleAnalyticsHelper.SendException("AddCarPage:BtnAdd_Clicked " + ex.Message, false);
                }
                // SaveAppData reports success with a null or empty string; any other text is shown
                // as the error message.
                string result = await MFData.SaveAppData();
                if (!string.IsNullOrEmpty(result))
                {
                    MFData.ActiveClient.Cars.Remove(currentCar);
                    await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), result, "dialog-ok".Translate());
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "addcar-caradded".Translate(), "dialog-ok".Translate());
                    // After the page is popped, the cars page, when it exists, shows the new car
                    // and refreshes its images.
                    App.NavPage.Pop();
                    if (ClientCarsPage.Instance != null)
                    {
                        ClientCarsPage.Instance.SetCarInfo(currentCar);
                        ClientCarsPage.Instance.UpdateCarsImage();
                    }
                }
            }
            // Edits the passed-in car object in place; on a save error the changed values stay on
            // that object and the page stays open for another try.
            if (Type == PageType.ChangeCar)
            {
                currentCar.CarKind = pkrKind.PickerControl.SelectedIndex;
                currentCar.Model = pkrModel.PickerControl.SelectedIndex < 0 ? null : CarModels.FirstOrDefault(x => x.Name == pkrModel.PickerControl.Items[pkrModel.PickerControl.SelectedIndex]);
                currentCar.FuelType = FuelTypes.FirstOrDefault(x => x.Name == pkrFuel.PickerControl.Items[pkrFuel.PickerControl.SelectedIndex]);
                currentCar.Number = tbCarNumber.Text;
                currentCar.Color = CarColors.FirstOrDefault(x => x.Name == pkrColor.PickerControl.Items[pkrColor.PickerControl.SelectedIndex]);
                currentCar.TankVolume = tank;
                if (carPhotoArray != null)
                {
                    currentCar.Photo = carPhotoArray;
                }
                string result = await MFData.SaveAppData();
                if (!string.IsNullOrEmpty(result))
                {
                    await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), result, "dialog-ok".Translate());
                    return;
                }
                await Application.Current.MainPage.DisplayAlert("", "addcar-carchanged".Translate(), "dialog-ok".Translate());
                App.NavPage.Pop();
                if (ClientCarsPage.Instance != null)
                {
                    ClientCarsPage.Instance.SetCarInfo(currentCar);
                    ClientCarsPage.Instance.UpdateCarsImage();

                }

            }
        }
        /// <summary>
        /// A cancelled pick returns null and changes nothing; otherwise the photo is previewed and
        /// held until save.
        /// </summary>
        async void ImageButton_Clicked(object sender, EventArgs e)
        {
            carPhoto = await MediaHelper.GetMedia();
            if (carPhoto == null)
                return;

            SetNewPhoto();
            IsAcceptButtonEnable();
        }
        /// <summary>
        /// Copies the picked photo into memory. On Android, data over 50000 bytes is resized
        /// through the platform IMediaHelper to 300 by 300, and a null resize result leaves both
        /// the preview and the stored bytes unchanged.
        /// </summary>
        void SetNewPhoto()
        {
            if (carPhoto == null)
                return;
            var myStream = new System.IO.MemoryStream();
            using (var photoStream = carPhoto.GetStream())
                photoStream.CopyTo(myStream);

            if (Device.RuntimePlatform == Device.Android)
            {
                if (myStream?.ToArray().Length > 50000)
                {
                    var resizedArray = DependencyService.Get<IMediaHelper>().ResizeImage(myStream.ToArray(), 300, 300);
                    if (resizedArray == null)
                    {
                        return;
                    }
                    myStream = new System.IO.MemoryStream(resizedArray);
                }
            }

            // The preview factory wraps a fresh copy of the bytes, so each stream request gets its
            // own stream positioned at the start.
            imgCar.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(myStream.ToArray()));
            carPhotoArray = myStream.ToArray();
        }
    }
}
