/*
 * Lets a user pick the app language and country, then either enter a phone number and accept the
 * conditions (personal mode) or enter a car number (organization mode, when the switch is on)
 * before continuing. Initialize fills the pickers and wires every handler after setting starting
 * values, so those values do not trigger the handlers. Button opacity doubles as the enabled flag:
 * SetMainButtonEnable writes 1.0 or 0.7 and MainButton_Clicked acts only at 1.0. A valid phone is
 * checked with the service on a background thread and saved through MFData. The result then opens
 * either the authorization page or the settings page.
 */
using SelriVio.Client.ClientSideV2.Pages;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core.Helper;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MFData = SelriVio.Core.MFData;
using Language = SelriVio.Core.Language;
using CountrySetting = SelriVio.Core.CountrySetting;
using StringExtension = SelriVio.Core.StringExtension;
using MFService = SelriVio.Core.MFService;
using PhoneValidationData = SelriVio.Core.PhoneValidationData;
using IAPIHelper = SelriVio.Core.IAPIHelper;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage1 : TrackedPage
    {
        /// <summary>
        /// Phone text with "+" removed; this is the string sent to ClientCheckUser.
        /// </summary>
        private string phoneNumberStr;
        /// <summary>
        /// Parsed result of ValidPhoneNumber; no value means the number failed validation.
        /// </summary>
        private long? phoneNumber;
        private long? serviceID;
        /// <summary>
        /// Flipped by the checkbox tap and required, together with a valid phone, to enable the
        /// button in personal mode.
        /// </summary>
        private bool condChecked;

        public override string Tag => "Страница ввода номера телефона";

        /// <summary>
        /// Created on first use and reused, so its Disappearing handler is subscribed only once.
        /// </summary>
        private AdminPasswordPopup adminPopup;

        public RegistrationPage1(string phoneNum = null)
        {
            InitializeComponent();

            // Initialize is async void, so the constructor returns before the culture call
            // completes and the rest of the setup runs.
            Initialize(phoneNum);
        }

        private async void Initialize(string phoneNum)
        {
            indicator.IsVisible = indicator.IsRunning = true;
            await MFData.SetCurrentCulture("");

            btnRegister.WidthRequest = StaticDeviceInfo.Width * 0.7;
            if (Device.RuntimePlatform == Device.iOS)
            {
                lbPhoneNumber.Padding = new Thickness(40, 0, 0, 0);
                btnRegister.HeightRequest = lbPhoneNumber.HeightRequest = 50;
            }
            btnRegister.Clicked += MainButton_Clicked;

            // Handler arguments are unused; this sets the starting opacity, which stays 0.7
            // because condChecked starts false.
            CellNumberTB_TextChanged(null, null);

            lbAcceptCondition.Text = StringExtension.Translate("registration-acceptconditions");
            lbAcceptCondition.UnderlineString = StringExtension.Translate("registration-acceptconditions_underline");
            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += (sender, e) =>
            {
                Device.OpenUri(new Uri("https://offer-provider.example/dogovoroferta_" + MFData.CurrentAppLang + ".html"));
            };
            lbAcceptCondition.GestureRecognizers.Add(gestureRecognizer);
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                if (imgAcceptConditionCheck == null)
                    return;

                // condChecked is flipped before SetMainButtonEnable runs, so the button reflects
                // the new state; the image is chosen from the old IsChecked value, which is
                // flipped last. From the start: tap, condChecked true, check image shown,
                // IsChecked true.
                condChecked = !condChecked;
                if (!imgAcceptConditionCheck.IsChecked)
                {
                    imgAcceptConditionCheck.Source = ImageSource.FromFile("LightGrayCheck.png");
                    SetMainButtonEnable();
                }
                else
                {
                    imgAcceptConditionCheck.Source = null;
                    SetMainButtonEnable();
                }
                imgAcceptConditionCheck.IsChecked = !imgAcceptConditionCheck.IsChecked;
            };
            imgAcceptConditionRect.GestureRecognizers.Add(tap);



            // A double tap on the version label opens the admin password popup.
            TapGestureRecognizer lblVersionTapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 2
            };
            lblVersionTapGestureRecognizer.Tapped += LblVersionTapped;
            lblVersion.GestureRecognizers.Add(lblVersionTapGestureRecognizer);

            #region Язык и страна
            if (MFService.Languages?.Count > 0)
            {
                for (int i = 0; i < MFService.Languages.Count; i++)
                {
                    pkrLanguage.PickerControl.Items.Add(MFService.Languages[i].LangName);
                }
                // IndexOf gives -1 when the current language is not in the list, leaving the
                // picker without a selection.
                if (MFData.CurrentAppLanguage != null)
                    pkrLanguage.PickerControl.SelectedIndex = MFService.Languages.IndexOf(MFData.CurrentAppLanguage);
            }
            // Subscribed after the initial selection so setting it does not re-run the culture
            // change.
            pkrLanguage.PickerControl.SelectedIndexChanged += PickerLanguage_SelectedIndexChanged;

            if (MFService.CountrySettings?.Count > 0)
            {
                for (int i = 0; i < MFService.CountrySettings.Count; i++)
                {
                    pkrCountry.PickerControl.Items.Add(MFService.CountrySettings[i].countryName);
                }
                // First country becomes current; the handler is attached afterwards so this does
                // not clear the phone field. With no countries, CurrentCountrySetting keeps its
                // previous value.
                pkrCountry.PickerControl.SelectedIndex = 0;
                MFData.CurrentCountrySetting = MFService.CountrySettings[0];
            }
            pkrCountry.PickerControl.SelectedIndexChanged += PickerCountry_SelectedIndexChanged;
            #endregion

            lbPhoneNumber.Keyboard = Keyboard.Numeric;
            // The incoming number is formatted before the TextChanged handlers exist, so this
            // assignment triggers neither.
            lbPhoneNumber.Text = PhoneHelper.FormattedPhoneNumber(phoneNum, MFData.CurrentCountrySetting?.countryPhoneMask);
            // PhoneHelper's handler is added first, then the validity check.
            lbPhoneNumber.TextChanged += PhoneHelper.PhoneNumber_Changed;
            lbPhoneNumber.TextChanged += CellNumberTB_TextChanged;

            lbCarNumber.TextChanged += CellNumberTB_TextChanged;

            typeSw.IsToggled = MFService.IsOrg;
            // Toggled is not yet subscribed, so visibility and button text are applied by a direct
            // call.
            TypeSw_Toggled(null, null);
            typeSw.Toggled += TypeSw_Toggled;

            UpdateTranslations();
            indicator.IsVisible = indicator.IsRunning = false;
        }

        /// <summary>
        /// Rewrites every caption from the current culture and forwards the refresh to the map,
        /// order detail and master pages where they exist.
        /// </summary>
        private void UpdateTranslations()
        {
            Title = StringExtension.Translate("registration-title");
            lblVersion.Text = StringExtension.Translate("system-version") + ": " + DependencyService.Get<IAPIHelper>().GetAppVersion();
            lbLanguageCaption.Text = StringExtension.Translate("registration-applanguage");
            lbCountryCaption.Text = StringExtension.Translate("registration-appcountry");
            lbPhoneNumberCaption.Text = StringExtension.Translate("registration-phonenumber");
            lbCarNumberCaption.Text = StringExtension.Translate("registration-carnumber");
            lbIsOrg.Text = StringExtension.Translate("registration-organization");
            // Repeats the label choice in TypeSw_Toggled so a language change keeps the text that
            // matches the mode.
            btnRegister.Text = typeSw.IsToggled ? StringExtension.Translate("registration-signin") : StringExtension.Translate("registration-confirmphonenumber");

            lbAcceptCondition.Text = StringExtension.Translate("registration-acceptconditions");
            lbAcceptCondition.UnderlineString = StringExtension.Translate("registration-acceptconditions_underline");

            App.Instance?.SetNavigationTitle(StringExtension.Translate("registration-title"));
            App.Instance?.mapPage?.UpdateTranslations();
            App.Instance?.mapPage?.OrderDetailInfo?.UpdateTranslations();
            MasterPage.Instance?.UpdateTranslations();
        }

        private async void PickerLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            indicator.IsVisible = indicator.IsRunning = true;

            // The language is found by its display name and its LangReduction is used as the
            // culture; with no match, nothing changes but the indicator.
            string selectedLanguage = MFService.Languages.FirstOrDefault(x => x.LangName == pkrLanguage.PickerControl.SelectedItem.ToString())?.LangReduction;
            // Captured before the items are cleared, because clearing drops the selection.
            int cnt = pkrCountry.PickerControl.SelectedIndex;
            if (!string.IsNullOrEmpty(selectedLanguage))
            {
                await MFData.SetCurrentCulture(selectedLanguage);

                // Detached while the list is rebuilt so clearing and reselecting does not wipe the
                // typed phone number.
                pkrCountry.PickerControl.SelectedIndexChanged -= PickerCountry_SelectedIndexChanged;
                pkrCountry.PickerControl.Items.Clear();
                if (MFService.CountrySettings?.Count > 0)
                {
                    for (int i = 0; i < MFService.CountrySettings.Count; i++)
                    {
                        pkrCountry.PickerControl.Items.Add(MFService.CountrySettings[i].countryName);
                    }
                    // Clamps a stale index: with 3 selected and only 2 countries now, or with -1,
                    // the first country is used.
                    if(cnt < 0 || cnt >= MFService.CountrySettings.Count)
                    {
                        cnt = 0;
                    }
                    pkrCountry.PickerControl.SelectedIndex = cnt;
                    pkrCountry.PickerControl.SelectedIndexChanged += PickerCountry_SelectedIndexChanged;
                    MFData.CurrentCountrySetting = MFService.CountrySettings[cnt];
                }                

                UpdateTranslations();
            }

            indicator.IsVisible = indicator.IsRunning = false;
        }

        private void PickerCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Matched by display name; if nothing matches, the previous country setting stays
            // current.
            CountrySetting selectedSetting = MFService.CountrySettings.FirstOrDefault(x => x.countryName == pkrCountry.PickerControl.SelectedItem.ToString());
            if (selectedSetting != null)
            {
                MFData.CurrentCountrySetting = selectedSetting;
            }

            // PhoneHelper's handler is detached so the reset text is not reformatted;
            // CellNumberTB_TextChanged still fires and re-evaluates the button.
            lbPhoneNumber.TextChanged -= PhoneHelper.PhoneNumber_Changed;
            lbPhoneNumber.Text = PhoneHelper.FormattedPhoneNumber(string.Empty, MFData.CurrentCountrySetting?.countryPhoneMask);
            lbPhoneNumber.TextChanged += PhoneHelper.PhoneNumber_Changed;
        }

        private void TypeSw_Toggled(object sender, ToggledEventArgs e)
        {
            // Switch on means organization mode: the car number is shown, and the phone entry and
            // conditions are hidden.
            slPhone.IsVisible = !typeSw.IsToggled;
            slCarNumber.IsVisible = typeSw.IsToggled;

            slConditions.IsVisible = !typeSw.IsToggled;

            btnRegister.Text = typeSw.IsToggled ? StringExtension.Translate("registration-signin") : StringExtension.Translate("registration-confirmphonenumber");

            SetMainButtonEnable();
        }

        private async void LblVersionTapped(object sender, EventArgs e)
        {
            if (adminPopup == null)
            {
                adminPopup = new AdminPasswordPopup();
                adminPopup.Disappearing += AdminPopup_Disappearing;
            }
            await Navigation.PushPopupAsync(adminPopup);
        }

        private async void AdminPopup_Disappearing(object sender, EventArgs e)
        {
            // Runs on every close of the popup; test mode is switched on only when the popup
            // reports success.
            if (!adminPopup.Result)
                return;

            MFService.TestMode = true;
            await Application.Current.MainPage.DisplayAlert("", StringExtension.Translate("system-testmodeon"), StringExtension.Translate("dialog-ok"));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Recomputes the button state when the page shows again, for example after returning
            // from the settings page.
            CellNumberTB_TextChanged(null, null);
        }

        private void CellNumberTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetMainButtonEnable();
        }

        private void SetMainButtonEnable()
        {
            if (!typeSw.IsToggled)
            {
                // A null result compares as false, so an invalid number or an unchecked box gives
                // 0.7.
                btnRegister.Opacity = PhoneHelper.ValidPhoneNumber(lbPhoneNumber.Text, MFData.CurrentCountrySetting?.countryPhoneMask) > 0 && condChecked ? 1.0 : 0.7;
            }
            else
            {
                // A car number needs at least six characters: "A123BC" enables the button, "A123B"
                // does not.
                btnRegister.Opacity = lbCarNumber.Text != null && lbCarNumber.Text.Length >= 6 ? 1.0 : 0.7;
            }
        }

        private async void MainButton_Clicked(object sender, EventArgs args)
        {
            // Opacity below 1 means disabled; dropping it to 0.7 right away ignores repeated taps
            // while the awaits below run.
            if (btnRegister.Opacity < 1)
                return;
            btnRegister.Opacity = 0.7;

            MFService.IsOrg = typeSw.IsToggled;
            if (MFService.IsOrg == false)
            {
                indicator.IsVisible = indicator.IsRunning = true;

                // Trim and remove "+": " +123 " becomes "123".
                phoneNumberStr = lbPhoneNumber.Text.Trim().Replace("+", "");
                phoneNumber = PhoneHelper.ValidPhoneNumber(phoneNumberStr, MFData.CurrentCountrySetting?.countryPhoneMask);
                if (!phoneNumber.HasValue)
                {
                    // On this path the button stays at 0.7 until a text change or the page
                    // reappearing recomputes it.
                    indicator.IsVisible = indicator.IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert(StringExtension.Translate("dialog-error"), StringExtension.Translate("auth-incorrectphonenumber"), StringExtension.Translate("dialog-ok"));
                    return;
                }

                // Cleared first so the log shown afterwards holds only this request's entries.
                App.ClearTestLog();

                // ClientCheckUser is synchronous, so Task.Run keeps the UI thread free while it
                // runs.
                PhoneValidationData res = await Task.Run(() => { return MFService.ClientCheckUser(phoneNumberStr); });

                await App.ShowTestLog(Application.Current.MainPage);

                if (!string.IsNullOrEmpty(res.ErrorMessage))
                {
                    indicator.IsVisible = indicator.IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert(StringExtension.Translate("dialog-error"), res.ErrorMessage, StringExtension.Translate("dialog-ok"));
                    // Restored to 1.0 so the user can retry after a server error.
                    btnRegister.Opacity = 1.0;
                    return;
                }
                serviceID = res.ServiceID;

                indicator.IsVisible = indicator.IsRunning = false;

                // The client is saved before navigation on both branches below.
                MFData.AddClient(phoneNumber.Value, res.ServiceID, MFData.CurrentAppLang, false);
                // A positive ServiceID goes straight to authorization by replacing the main page.
                // Zero or less pushes the settings page onto the navigation stack.
                if (res.ServiceID > 0)
                {
                    Application.Current.MainPage = new AutorizationPage();
                    btnRegister.Opacity = 1.0;
                }
                else
                {
                    App.NavPage.Title = StringExtension.Translate("settings-title");
                    App.NavPage.Push(new SettingsPage(true));
                    btnRegister.Opacity = 1.0;
                }
            }
            else
            {
                // Organization mode does no server check here; the car number is saved in upper
                // case and authorization opens directly.
                MFData.AddClient(lbCarNumber.Text.ToUpper(), MFData.CurrentAppLang);
                Application.Current.MainPage = new AutorizationPage();
                btnRegister.Opacity = 1.0;
            }
        }
    }
}
