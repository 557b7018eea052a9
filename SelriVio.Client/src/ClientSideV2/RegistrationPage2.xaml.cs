/*
 * Drives the step where a user enters an SMS code to confirm a phone number. The checkbox tap sets
 * the confirm button's opacity, and the opacity then acts as its enabled flag. The resend button
 * asks the service for a new code and stores the returned service ID. The confirm button sends the
 * entered code with that ID. On success it registers the client and pushes the settings page.
 */
using System;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SelriVio.Core.Helper;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage2 : TrackedPage
    {
        public override string Tag => "Страница ввода смс-кода";
        /// <summary>
        /// Phone number with surrounding spaces and any "+" removed, rebuilt before each service
        /// call.
        /// </summary>
        string phoneNumberStr;
        string phoneNumber;
        /// <summary>
        /// Null until a resend succeeds on this page; Convert.ToInt64 then turns null into 0 when
        /// confirming.
        /// </summary>
        long? serviceID;

        public RegistrationPage2(string phoneNum)
        {
            InitializeComponent ();
            Initialize ();
            SetContent ();
            // Set after the handlers are wired, which works because none of them can fire before
            // the constructor returns.
            phoneNumber = phoneNum;
        }
        void SetContent()
        {
            btnGetAnotherCode.Clicked += RepeatValidataion; 
            btnConfirm.Clicked += BtnConfirm_Clicked;
        }
        void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            // Opacity below 1 means the conditions checkbox is not ticked, so the tap is ignored.
            if (btnConfirm.Opacity < 1)
                return;
            Validation();
        }
        void Initialize()
        {
            // Both buttons take 70% of the screen width, e.g. 280 on a 400-wide device.
            btnGetAnotherCode.WidthRequest = btnConfirm.WidthRequest = StaticDeviceInfo.Width * 0.7;
            btnGetAnotherCode.Text = "registration-getanothercode".Translate();
            btnConfirm.Text = "registration-confirmphonenumber".Translate();
            lbAcceptCondition.Text = "registration-acceptconditions".Translate();
            lbAcceptCondition.UnderlineString= "registration-acceptconditions_underline".Translate();
            tbCode.Placeholder = "registration-entercode".Translate();

            TapGestureRecognizer lbAcceptedTap = new TapGestureRecognizer();
            lbAcceptedTap.Tapped += (sender, e) =>
            {
                Device.OpenUri(new Uri("https://fuelapp.example/dogovoroferta" + MFData.CurrentAppLang + ".html"));
            };
            lbAcceptCondition.GestureRecognizers.Add(lbAcceptedTap);
            TapGestureRecognizer acceptedTap = new TapGestureRecognizer();
            acceptedTap.Tapped += (sender, e) =>
            {

                if (imgAcceptConditionCheck == null)
                    return;
                if(!imgAcceptConditionCheck.IsChecked)
                {
                    imgAcceptConditionCheck.Source = ImageSource.FromFile("LightGrayCheck.png");
                    btnConfirm.Opacity=1;}
                else{ imgAcceptConditionCheck.Source = null;
                btnConfirm.Opacity = 0.4;}
                imgAcceptConditionCheck.IsChecked = !imgAcceptConditionCheck.IsChecked;

            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the check image itself also takes taps; on every platform the surrounding
                // rectangle does.
                imgAcceptConditionCheck.GestureRecognizers.Add(acceptedTap);
                btnGetAnotherCode.Margin = new Thickness(0, 0, 0, 10); 
            }
            imgAcceptConditionRect.GestureRecognizers.Add(acceptedTap);
            if (Device.RuntimePlatform == Device.iOS)
            {
                tbCode.Padding = new Thickness(8, 0, 0, 0);
                tbCode.HeightRequest = btnGetAnotherCode.HeightRequest = btnConfirm.HeightRequest = 50;
                btnGetAnotherCode.BorderColor = Color.LightGray;
                btnGetAnotherCode.BorderWidth = 1;
            }
        }
        void BaseEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Larger font for typed digits, smaller one so the placeholder fits when the field is
            // empty.
            if (tbCode.Text != null && tbCode.Text != "")
                tbCode.FontSize = 25;
            else
                tbCode.FontSize = 13;
        }
        /// <summary>
        /// Not awaited by its caller, so the 30 one-second waits run in the background while the
        /// resend request proceeds; opacity 0.7 blocks further resends until it returns to 1.
        /// </summary>
        async void AllowRepeatSms()
        {
            btnGetAnotherCode.Opacity = 0.7;
            for (int i=30; i>0;i--)
                await System.Threading.Tasks.Task.Delay(1000);
            btnGetAnotherCode.Opacity = 1;
        }
       
        async void RepeatValidataion(object sender, EventArgs e)
        {
            if (btnGetAnotherCode.Opacity < 1)
                return;
            // The cooldown starts before validation, so it applies even when the number is
            // rejected.
            AllowRepeatSms();
            phoneNumberStr = phoneNumber.Trim().Replace("+", "");
            // A null result means the number does not fit the current country's mask.
            if (!SelriVio.Core.Helper.PhoneHelper.ValidPhoneNumber(phoneNumberStr,MFData.CurrentCountrySetting?.countryPhoneMask).HasValue)  // Если метод возвращает null, то все плохо
            {
                await App.Current.MainPage.DisplayAlert("dialog-error".Translate(), "auth-incorrectphonenumber".Translate(), "dialog-ok".Translate());
                return;
            }
           
            App.ClearTestLog();
            // Runs the blocking service call off the UI thread.
            PhoneValidationData res = await System.Threading.Tasks.Task.Run(() => MFService.PhoneValidation(phoneNumberStr));
            await App.ShowTestLog(Application.Current.MainPage);
            if (!string.IsNullOrEmpty(res.ErrorMessage))
            {
                await App.Current.MainPage.DisplayAlert("dialog-error".Translate(), res.ErrorMessage, "dialog-ok".Translate());
                return;
            }
            // Kept so the confirmation call can refer to the code request just issued.
            serviceID = res.ServiceID;
        }


        async void Validation()
        {
            // An empty field or unticked conditions returns silently; a whitespace-only code
            // passes here and is caught by the trimmed check below.
            if (string.IsNullOrEmpty(tbCode.Text) || btnConfirm.Opacity < 1)
                return;

            string entercode = tbCode.Text.Trim();
            if (string.IsNullOrEmpty(entercode))
            {
                await App.Current.MainPage.DisplayAlert("dialog-error".Translate(), "registration-emptycode".Translate(), "dialog-ok".Translate());
                return;
            }


            App.ClearTestLog();
            PhoneValidationData res = await MFService.SmsConfirmation(entercode, Convert.ToInt64(serviceID));
            await App.ShowTestLog(Application.Current.MainPage);
            // Service error messages are shown first; only then is the Result flag treated as a
            // wrong code.
            if (!string.IsNullOrEmpty(res.ErrorMessage))
            {
                await App.Current.MainPage.DisplayAlert("dialog-error".Translate(), res.ErrorMessage, "dialog-ok".Translate());
                return;
            }
            if (!res.Result)
            {
                await App.Current.MainPage.DisplayAlert("dialog-error".Translate(), "registration-incorrectcode".Translate(), "dialog-ok".Translate());
                return;
            }
            else
            {
                phoneNumberStr = phoneNumber.Trim().Replace("+", "");
                // Registers the client with the mask-normalised number, the service ID from the
                // confirmation reply and the current language, then moves to settings.
                MFData.AddClient(PhoneHelper.ValidPhoneNumber(phoneNumberStr, MFData.CurrentCountrySetting?.countryPhoneMask).Value, res.ServiceID, MFData.CurrentAppLang, false);
                App.NavPage.Title = "settings-title".Translate();
                App.NavPage.Push(new SettingsPage(true));
            }
        }
    }

}
