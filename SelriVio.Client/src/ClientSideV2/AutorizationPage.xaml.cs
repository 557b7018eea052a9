/*
 * Runs a four-digit PIN login screen. Keypad taps append digits to a hidden entry, FakeEntry,
 * whose TextChanged handler redraws the four PIN dots and starts validation once four digits are
 * present. A shared pageLocked flag, set through PageSetEnable, keeps taps and validation out
 * while a network call, recovery or auto-login is running. On appearing, the page first tries to
 * log in silently with a stored PIN if activity was recent. Otherwise the user's PIN goes through
 * a user check, then authentication, then a data fetch, and the page then navigates to settings or
 * the main page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;

using SelriVio.Client.ClientSide.Helper;
using SelriVio.Client.ClientSideV2.Pages;
using SelriVio.Client.IHelpers;
using SelriVio.Core;
using static SelriVio.Core.Common.Settings;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.IHelpers.GoogleAnalHelper;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutorizationPage : TrackedPage
    {
        /// <summary>
        /// Raised by PageSetEnable(false) and checked by every input handler, so taps do nothing
        /// while a request or auto-login is running.
        /// </summary>
        bool pageLocked = false;

        /// <summary>
        /// Made on the first double tap of the version label and reused afterwards, so its
        /// Disappearing handler is attached only once.
        /// </summary>
        AdminPasswordPopup adminPopup = null;

        /// <summary>
        /// The empty and filled dot images shown for each of the four PIN positions; SetBaseImages
        /// assigns them once.
        /// </summary>
        ImageSource uncheckedImageSource = ImageSource.FromFile("RadioButtonImageUncheked.png");
        ImageSource checkedImageSource = ImageSource.FromFile("RadioButtonImageCheked.png");
        /// <summary>
        /// Keypad button height as a share of screen height, for example 800 × 0.105 = 84.
        /// Initialize lowers it on iOS.
        /// </summary>
        public int DigitButtonHeight { get; set; } = (int)(StaticDeviceInfo.Height * 0.105);

        /// <summary>
        /// Default corner radius for the keypad buttons; on iOS it becomes half the button height.
        /// </summary>
        public int DigitButtonBorderRadius { get; set; } = 100;
        /// <summary>
        /// Left and right margin of the PIN row, 13% of screen width each, for example 52 on a
        /// 400-wide screen.
        /// </summary>
        public Thickness PasswordMargin { get; set; } = new Thickness((int)(StaticDeviceInfo.Width * 0.13), 0, (int)(StaticDeviceInfo.Width * 0.13), 0);
        public override string Tag
        {
            get
            {
                return "Страница авторизации";
            }
        }

        /// <summary>
        /// Initialize runs before BindingContext is set, so the iOS size changes made before its
        /// first await are already in place when the bindings are read.
        /// </summary>
        public AutorizationPage()
        {
            InitializeComponent();
            Initialize();
            BindingContext = this;
        }
        /// <summary>
        /// Async void, so the constructor does not wait for it. Everything after the culture await,
        /// including the translated texts, may be applied after the page is built.
        /// </summary>
        async void Initialize()
        {
            // On iOS the button is 0.095 of screen height with a fully round radius, for example
            // 800 → 76 high and radius 38.
            if (Device.RuntimePlatform == Device.iOS)
            {
                DigitButtonHeight = (int)(StaticDeviceInfo.Height * 0.095);
                DigitButtonBorderRadius = DigitButtonHeight / 2;
            }

            // A double tap on the version label opens the admin password popup.
            var tgr_LblVersion_tap = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 2
            };
            tgr_LblVersion_tap.Tapped += LblVersionTapped;
            lbVersion.GestureRecognizers.Add(tgr_LblVersion_tap);

            // Organisation mode shows the car number in place of the phone number.
            if (MFService.IsOrg)
            {
                lbPhoneNumber.Text = MFData.ActiveClient.CarNumber;
            }
            else
            {
                lbPhoneNumber.Text = MFData.ActiveClient.FullPhoneNumber;
            }

            SetBaseImages();

            // Set before the handlers are attached, so clearing the text here does not trigger the
            // PIN logic.
            FakeEntry.Text = String.Empty;
            FakeEntry.TextChanged += FakeEntry_TextChanged;
            FakeEntry.TextChanged += SelriVio.Core.Helper.TextValidation.TextOnlyDigits;
            FakeEntry.TextChanged += PasswordHelper.PassLength_TextChanged;

            // PIN recovery is offered only outside organisation mode, and the tap handler is
            // attached only when the label is visible.
            lbPasswordRecovery.IsVisible = !MFService.IsOrg;

            if (lbPasswordRecovery.IsVisible)
            {
                var tgr_LblPasswordRecovery_tap = new TapGestureRecognizer();
                tgr_LblPasswordRecovery_tap.Tapped += RecoveryPass;
                lbPasswordRecovery.GestureRecognizers.Add(tgr_LblPasswordRecovery_tap);
            }

            // One recognizer is shared by the three change-user views, so they all lead to the
            // same reset.
            var tgr_NewClient_tap = new TapGestureRecognizer();
            tgr_NewClient_tap.Tapped += CreateNewClientLB_Tapped;
            slNewClient.GestureRecognizers.Add(tgr_NewClient_tap);
            lbChangeUser.GestureRecognizers.Add(tgr_NewClient_tap);
            imgChangeUser.GestureRecognizers.Add(tgr_NewClient_tap);

            Btn0.Clicked += Btn_Clicked;

            var tgr_ChangeNumber_tap = new TapGestureRecognizer();
            tgr_ChangeNumber_tap.Tapped += phoneNumberSl_Tapped;
            slPhoneNumber.GestureRecognizers.Add(tgr_ChangeNumber_tap);

            // The erase recognizer is also attached to the digit grids below. Btn_Clicked tells a
            // grid tap from an erase tap by what its sender is.
            var tgr_EraseButton_tap = new TapGestureRecognizer();
            tgr_EraseButton_tap.Tapped += Btn_Clicked;
            btnErase.GestureRecognizers.Add(tgr_EraseButton_tap);

            if (Device.RuntimePlatform == Device.iOS)
            {
                btnErase.WidthRequest = 60;
            }

            Btn1.Clicked += Btn_Clicked;
            Btn2.Clicked += Btn_Clicked;
            Btn3.Clicked += Btn_Clicked;
            Btn4.Clicked += Btn_Clicked;
            Btn5.Clicked += Btn_Clicked;
            Btn6.Clicked += Btn_Clicked;
            Btn7.Clicked += Btn_Clicked;
            Btn8.Clicked += Btn_Clicked;
            Btn9.Clicked += Btn_Clicked;

            grDigit1.GestureRecognizers.Add(tgr_EraseButton_tap);
            grDigit2.GestureRecognizers.Add(tgr_EraseButton_tap);
            grDigit3.GestureRecognizers.Add(tgr_EraseButton_tap);
            grDigit4.GestureRecognizers.Add(tgr_EraseButton_tap);
            grDigit5.GestureRecognizers.Add(tgr_EraseButton_tap);
            grDigit6.GestureRecognizers.Add(tgr_EraseButton_tap);
            grDigit7.GestureRecognizers.Add(tgr_EraseButton_tap);
            grDigit8.GestureRecognizers.Add(tgr_EraseButton_tap);
            grDigit9.GestureRecognizers.Add(tgr_EraseButton_tap);

            if (Device.RuntimePlatform == Device.iOS)
            {
                lbChangeUser.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            }

            // Sets the culture before any "key".Translate() texts below are read; the spinner
            // shows during that wait.
            if (!MFData.IsCultureSetUp)
            {
                indicator.IsVisible = indicator.IsRunning = true;
                await MFData.SetCurrentCulture();
                indicator.IsVisible = indicator.IsRunning = false;
            }

            lbVersion.Text = $"{"system-version".Translate()}: {DependencyService.Get<IAPIHelper>().GetAppVersion()}";

            lbChangeUser.Text = "auth-changeuser".Translate();
            lbEnterPin.Text = "auth-enterpin".Translate();
            lbPasswordRecovery.Text = "auth-forgotpin".Translate();

            // Other live pages refresh their translations once the culture is known.
            App.Instance?.mapPage?.UpdateTranslations();
            App.Instance?.mapPage?.OrderDetailInfo?.UpdateTranslations();

            MasterPage.Instance?.UpdateTranslations();
        }

        /// <summary>
        /// Locks the keypad for the whole auto-login attempt, so the PIN written into FakeEntry by
        /// AutoLogin does not start ValidatePassword as well.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Opened();

            PageSetEnable(false);

            await AutoLogin();

            PageSetEnable(true);
        }

        /// <summary>
        /// Navigation.PushPopupAsync comes from the Rg.Plugins.Popup extensions.
        /// </summary>
        private async void LblVersionTapped(object sender, EventArgs e)
        {
            if (adminPopup == null)
            {
                adminPopup = new AdminPasswordPopup();
                adminPopup.Disappearing += AdminPopup_Disappearing;
            }

            await Navigation.PushPopupAsync(adminPopup);
        }

        /// <summary>
        /// Test mode is switched on only when the popup reports a positive Result; closing it any
        /// other way does nothing.
        /// </summary>
        private async void AdminPopup_Disappearing(object sender, EventArgs e)
        {
            if (!adminPopup.Result) return;

            MFService.TestMode = true;

            await Application.Current.MainPage.DisplayAlert("", "system-testmodeon".Translate(), "dialog-ok".Translate());
        }

        /// <summary>
        /// Leaves the session and moves to registration. It drops the active client, resets the
        /// last activity date to MinValue so AutoLogin will not fire next time, clears the stored
        /// client id and saves the state.
        /// </summary>
        void CreateNewClientLB_Tapped(object sender, EventArgs e)
        {
            if (pageLocked) return;

            App.NavPage = new NavigationPage(new RegistrationPage1() { Title = "registration-title".Translate() }) { Title = "registration-title".Translate() };

            Application.Current.MainPage = App.NavPage;

            MFService.CloseSession();

            MFData.DropActiveClient();

            AppState.LastActivityDate = DateTime.MinValue;

            AppState.ActiveClientId = 0;

            AppState.Save();
        }

        /// <summary>
        /// Tapping the phone number row shows or hides the new client option.
        /// </summary>
        void phoneNumberSl_Tapped(object sender, EventArgs e)
        {
            slNewClient.IsVisible = !slNewClient.IsVisible;
        }

        /// <summary>
        /// Shared handler for digit buttons, the erase button and the digit grids. Each digit
        /// button appends one character; erase clears the whole entry, not only the last digit.
        /// </summary>
        void Btn_Clicked(object sender, EventArgs e)
        {
            if (pageLocked) return;

            // A grid tap is redirected to its first child. When that child is a digit button, the
            // tap enters that digit like a direct click.
            if (sender is Grid)
            {
                sender = (sender as Grid).Children[0];
            }

            ClientSide.Helper.Extensions.GrayOnControlTapped(sender, e);

            var btn = sender as Button;

            // Any sender that is not a Button ends here. It clears the text only if it is the
            // erase button.
            if (btn == null)
            {
                if (sender == btnErase)
                {
                    if (FakeEntry.Text != null && FakeEntry.Text.Length > 0)
                    {
                        FakeEntry.Text = "";
                    }
                }

                return;
            }

            if (btn == Btn0)
            {
                FakeEntry.Text += '0';
                return;
            }

            if (btn == Btn1)
            {
                FakeEntry.Text += '1';
                return;
            }

            if (btn == Btn2)
            {
                FakeEntry.Text += '2';
                return;
            }

            if (btn == Btn3)
            {
                FakeEntry.Text += '3';
                return;
            }

            if (btn == Btn4)
            {
                FakeEntry.Text += '4';
                return;
            }

            if (btn == Btn5)
            {
                FakeEntry.Text += '5';
                return;
            }

            if (btn == Btn6)
            {
                FakeEntry.Text += '6';
                return;
            }

            if (btn == Btn7)
            {
                FakeEntry.Text += '7';
                return;
            }

            if (btn == Btn8)
            {
                FakeEntry.Text += '8';
                return;
            }

            if (btn == Btn9)
            {
                FakeEntry.Text += '9';
                return;
            }
        }

        /// <summary>
        /// Dims Btn0 and the digit grids to half opacity and sets pageLocked. The digit buttons
        /// themselves are not disabled, so blocking their input relies on the pageLocked checks.
        /// </summary>
        void PageSetEnable(bool isEnable)
        {
            if (!isEnable)
            {
                Btn0.Opacity = 0.5;
                grDigit1.Opacity = 0.5;
                grDigit2.Opacity = 0.5;
                grDigit3.Opacity = 0.5;
                grDigit4.Opacity = 0.5;
                grDigit5.Opacity = 0.5;
                grDigit6.Opacity = 0.5;
                grDigit7.Opacity = 0.5;
                grDigit8.Opacity = 0.5;
                grDigit9.Opacity = 0.5;
            }
            else
            {
                Btn0.Opacity = 1;
                grDigit1.Opacity = 1;
                grDigit2.Opacity = 1;
                grDigit3.Opacity = 1;
                grDigit4.Opacity = 1;
                grDigit5.Opacity = 1;
                grDigit6.Opacity = 1;
                grDigit7.Opacity = 1;
                grDigit8.Opacity = 1;
                grDigit9.Opacity = 1;
            }

            lbChangeUser.IsEnabled = isEnable;
            btnErase.IsEnabled = isEnable;

            pageLocked = !isEnable;

            indicator.IsVisible = !isEnable;
            indicator.IsRunning = !isEnable;
        }

        /// <summary>
        /// Each position has an empty image and a filled image; SetPassImages only toggles the
        /// filled one's visibility.
        /// </summary>
        void SetBaseImages()
        {
            FirstDigitImageEmpty.Source = uncheckedImageSource;
            FirstDigitImageFill.Source = checkedImageSource;
            SecondDigitImageEmpty.Source = uncheckedImageSource;
            SecondDigitImageFill.Source = checkedImageSource;
            ThirdDigitImageEmpty.Source = uncheckedImageSource;
            ThirdDigitImageFill.Source = checkedImageSource;
            FourthDigitImageEmpty.Source = uncheckedImageSource;
            FourthDigitImageFill.Source = checkedImageSource;
        }

        /// <summary>
        /// Locks the page and runs the service's password recovery on a background thread. An empty
        /// or null result counts as success and shows the "PIN sent by email" notice; any other
        /// text is shown as the error. The page is unlocked afterwards either way.
        /// </summary>
        async void RecoveryPass(object sender, EventArgs e)
        {
            if (MFService.IsOrg) return;

            if (pageLocked) return;

            PageSetEnable(false);

            App.ClearTestLog();

            // The test log is cleared before the call and shown after it, so it covers only this
            // request.
            var res = await Task.Run(() => MFService.RestorePassword());

            await App.ShowTestLog(Application.Current.MainPage);

            if (!String.IsNullOrEmpty(res))
            {
                await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), res, "dialog-ok".Translate());
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("dialog-info".Translate(), "auth-pinsentbyemail".Translate(), "dialog-ok".Translate());
            }

            PageSetEnable(true);
        }

        /// <summary>
        /// The dots are redrawn even while the page is locked, so a PIN written by AutoLogin still
        /// shows.
        /// </summary>
        void FakeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetPassImages();

            if (pageLocked) return;

            // Validation starts on exactly four characters, for example "123" → "1234". A fifth
            // character does not start it again.
            if (FakeEntry.Text != null && FakeEntry.Text.Length == 4)
            {
                ValidatePassword();
            }
        }

        /// <summary>
        /// Returns true when the service reports the user as authorized after the optional silent
        /// attempt.
        /// </summary>
        async Task<bool> AutoLogin()
        {
            MFService.Authorized = false;

            // A silent login is tried only if activity was recorded, less than five minutes have
            // passed and a non-empty PIN is stored. For example, last activity 3 minutes ago with
            // PIN "1234" qualifies; 6 minutes ago does not.
            if (AppState.LastActivityDate > DateTime.MinValue &&
                (DateTime.Now - AppState.LastActivityDate).TotalMinutes < 5 &&
                MFData.ActiveClient?.Pass != null &&
                MFData.ActiveClient.Pass.Length > 0)
            {
                MFService.IsOrg = AppState.IsOrg;

                // The TextChanged handler fires here, but pageLocked is set by OnAppearing, so it
                // only redraws the dots and does not call ValidatePassword.
                FakeEntry.Text = MFData.ActiveClient.Pass;

                SetPassImages();

                if (MFService.IsOrg)
                {
                    await MFService.CheckPassword(MFData.ActiveClient.Pass);
                }
                else
                {
                    await MFService.ClientAuthUser(MFData.ActiveClient.ServiceID, MFData.ActiveClient.Pass);
                }
                // A refused or failed attempt leaves the PIN field empty for the user's own PIN.
                if (!MFService.Authorized)
                    FakeEntry.Text = "";
            }

            // MFService.Authorized was reset to false at the start, so this branch runs only when
            // a silent attempt above succeeded.
            if (MFService.Authorized)
            {
                if (MFData.ActiveClient?.ServiceID > 0)
                {
                    GoogleAnalyticsHelper.SetUserId($"{MFData.ActiveClient.ServiceID}");
                }

                MFData.ActiveClient.LogInDate = DateTime.Now;
                App.Instance.mapPage.CarLocation = AppState.CarLocation;

                // Detaches the shared map page from its previous parent before it is placed in a
                // new MainPage.
                App.Instance.mapPage.Parent = null;
                App.Instance.MainPage = new MainPage(App.Instance.mapPage);
                                
                // The client data is fetched in the background and the method returns true without
                // waiting. The map view is refreshed on the UI thread once the data arrives.
                Task.Run(async () =>
                {
                    await MFService.ClientGetData();

                    if (App.Instance.mapPage != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            App.Instance.mapPage.ShowCurrentView();
                        });
                    }
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Async void, started from the TextChanged handler. It locks the page itself and unlocks
        /// it on each error path that stays on this page.
        /// </summary>
        async void ValidatePassword()
        {
            var phoneNumber = "";

            // Outside organisation mode, a service phone number is needed to look up the user.
            // Without one, an error is shown and the page is left unlocked.
            if (!MFService.IsOrg)
            {
                phoneNumber = MFData.ActiveClient.ServicePhoneNumber;

                if (String.IsNullOrEmpty(phoneNumber))
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "dialog-error".Translate(),
                        "auth-incorrectphonenumber".Translate() + " " + MFData.ActiveClient.ServicePhoneNumber,
                        "dialog-ok".Translate());

                    return;
                }
            }

            PageSetEnable(false);

            if (!MFService.IsOrg)
            {
                App.ClearTestLog();

                var res = await Task.Run(() => MFService.ClientCheckUser(phoneNumber));

                await App.ShowTestLog(Application.Current.MainPage);

                if (!String.IsNullOrEmpty(res.ErrorMessage))
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "dialog-error".Translate(),
                        res.ErrorMessage,
                        "dialog-ok".Translate());

                    FakeEntry.Text = String.Empty;

                    PageSetEnable(true);

                    return;
                }

                // A ServiceID of 0 means the phone number is not registered. The user is sent to
                // registration with the number filled in, and this page is not unlocked.
                if (res.ServiceID == 0)
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "dialog-error".Translate(),
                        "auth-usernotfound".Translate(),
                        "dialog-ok".Translate());

                    App.NavPage = new NavigationPage(
                        new RegistrationPage1(MFData.ActiveClient.FullPhoneNumber))
                    { Title = "registration-title".Translate() };

                    Application.Current.MainPage = App.NavPage;

                    return;
                }

                // The looked-up ServiceID is stored on the active client, ready for the
                // ClientAuthUser call below.
                MFData.ActiveClient.ServiceID = res.ServiceID;
            }

            App.ClearTestLog();

            // Cleared first so the flag reflects only the result of this authentication.
            MFService.Authorized = false;

            var msg = String.Empty;

            if (MFService.IsOrg)
            {
                msg = await MFService.CheckPassword(FakeEntry.Text);
            }
            else
            {
                msg = await MFService.ClientAuthUser(MFData.ActiveClient.ServiceID, FakeEntry.Text);
            }

            await App.ShowTestLog(Application.Current.MainPage);

            if (!String.IsNullOrEmpty(msg))
            {
                await Application.Current.MainPage.DisplayAlert(
                    "dialog-error".Translate(),
                    msg,
                    "dialog-ok".Translate());

                FakeEntry.Text = String.Empty;

                PageSetEnable(true);

                return;
            }

            // Stored only after a successful authentication; AutoLogin reuses it within the
            // five-minute window.
            MFData.ActiveClient.Pass = FakeEntry.Text;

            App.ClearTestLog();

            msg = await Task.Run(() => { return MFService.ClientGetData(); });

            await App.ShowTestLog(Application.Current.MainPage);

            if (!String.IsNullOrEmpty(msg))
            {
                await Application.Current.MainPage.DisplayAlert(
                    "dialog-error".Translate(),
                    msg,
                    "dialog-ok".Translate());

                FakeEntry.Text = String.Empty;

                PageSetEnable(true);

                return;
            }

            GoogleAnalyticsHelper.SetUserId($"{MFData.ActiveClient.ServiceID}");

            // A non-organisation client with no email is sent to settings first. Others go
            // straight to the main page with a fresh login date.
            if (!MFService.IsOrg && String.IsNullOrEmpty(MFData.ActiveClient.Email))
            {
                App.NavPage = new NavigationPage(new SettingsPage()) { Title = "settings-title".Translate() };

                Application.Current.MainPage = App.NavPage;
            }
            else
            {
                MFData.ActiveClient.LogInDate = DateTime.Now;

                Application.Current.MainPage = new MainPage(App.Instance.mapPage);

                MainPage.Instance.masterPage.UpdateInfo();
            }

            // Asks for push registration only once. PushRequested stays true even when
            // registration fails, so the request is not repeated.
            if (!MFService.IsOrg && !AppState.PushRegistered && !AppState.PushRequested)
            {
                var result = await DependencyService.Get<IPushNotificationsHelper>().Register();

                AppState.PushRegistered = result;
                AppState.PushRequested = true;
                AppState.Save();
            }

            // Runs on every successful login, not only after a registration request, so the client
            // flag follows the saved registration state.
            MFData.ActiveClient.AllowMessages = AppState.PushRegistered;
        }

        /// <summary>
        /// Shows the filled dot for each position up to the text length; for example, length 2
        /// fills the first two dots and hides the third and fourth.
        /// </summary>
        void SetPassImages()
        {
            if (FakeEntry.Text.Length >= 1)
            {
                FirstDigitImageFill.IsVisible = true;
            }
            else
            {
                FirstDigitImageFill.IsVisible = false;
            }
            if (FakeEntry.Text.Length >= 2)
            {
                SecondDigitImageFill.IsVisible = true;
            }
            else
            {
                SecondDigitImageFill.IsVisible = false;
            }
            if (FakeEntry.Text.Length >= 3)
            {
                ThirdDigitImageFill.IsVisible = true;
            }
            else
            {
                ThirdDigitImageFill.IsVisible = false;
            }
            if (FakeEntry.Text.Length >= 4)
            {
                FourthDigitImageFill.IsVisible = true;
            }
            else
            {
                FourthDigitImageFill.IsVisible = false;
            }
        }
    }
}
