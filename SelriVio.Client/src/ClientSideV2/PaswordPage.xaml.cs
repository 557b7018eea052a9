/*
 * Lets the user set a four-character PIN by typing it twice and then registers the active client
 * with it. Both entries' TextChanged handlers cap input at four characters, update the check icons
 * and set the accept button's opacity. BtnAccept_Clicked uses that opacity as its enabled flag and
 * sends the client's stored details plus the PIN to MFService. On success it keeps the returned
 * ServiceID and the PIN, saves app data and replaces the root page with MainPage.
 */
using System;
using SelriVio.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.IHelpers.GoogleAnalHelper;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class PaswordPage : TrackedPage
    {
        /// <summary>
        /// Overrides the TrackedPage base's Tag with a fixed label for this page.
        /// </summary>
        public override string Tag
        {
            get
            {
                return "Страница создания пароля";
            }
        }
        public PaswordPage()
        {
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// The button starts at 0.7 opacity, which BtnAccept_Clicked treats as disabled, and is 70%
        /// of device width (e.g. 400 → 280). The padding, height and margin changes apply only on
        /// iOS.
        /// </summary>
        private void Initialize()
        {
            btnAccept.WidthRequest = StaticDeviceInfo.Width * 0.7;
            btnAccept.Opacity = 0.7;
            btnAccept.Clicked += BtnAccept_Clicked;
            lbPassword.TextChanged += LbPassword_TextChanged;
            lbPasswordRepeat.TextChanged += LbPasswordRepeat_TextChanged;
            if (Device.RuntimePlatform == Device.iOS)
            {
                lbPassword.Padding = lbPasswordRepeat.Padding = new Thickness(40, 0, 0, 0);
                lbPasswordRepeat.HeightRequest = btnAccept.HeightRequest = lbPassword.HeightRequest = 50;
                lbPassword.Margin = new Thickness(0, 0, 0, 10);
            }
            btnAccept.Text = "dialog-accept".Translate();
            lbPassword.Placeholder = "pwd-placeholder".Translate();
            lbPasswordRepeat.Placeholder = "pwd-repeatplaceholder".Translate();
        }

        /// <summary>
        /// The button is always tappable, so opacity below 1 is what keeps it inert until
        /// IsAcceptButtonEnable sets it to 1 on a valid matching pair.
        /// </summary>
        private async void BtnAccept_Clicked(object sender, EventArgs e)
        {
            if (btnAccept.Opacity < 1)
            {
                return;
            }
            var result = await MFService.ClientRegisterUser(MFData.ActiveClient.ServicePhoneNumber, MFData.ActiveClient.FirstName
                , MFData.ActiveClient.LastName, MFData.ActiveClient.AllowMessages, lbPassword.Text, MFData.ActiveClient.Email);
            // A non-empty ErrorMessage counts as failure and leaves the client data unchanged, so
            // the user can retry from this page.
            if (!String.IsNullOrEmpty(result.ErrorMessage))
            {
                await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), result.ErrorMessage, "dialog-ok".Translate());
            }
            else
            {
                App.ClearTestLog();
                // The ServiceID and the PIN are stored and saved before the root page is replaced, so the
                // registered identity outlives this page.
                MFData.ActiveClient.ServiceID = result.ServiceID;
                MFData.ActiveClient.Pass = lbPassword.Text;
                MFData.SaveAppData();
                Application.Current.MainPage = new MainPage(App.Instance.mapPage);
            }
        }

        /// <summary>
        /// Text longer than four characters is cut back to four, e.g. "12345" → "1234". Assigning
        /// Text raises TextChanged again with the shorter value, and that second call takes the
        /// else branch to refresh the icon and button.
        /// </summary>
        private void LbPasswordRepeat_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeFontSize(sender);
            if (!String.IsNullOrEmpty(lbPasswordRepeat.Text) && lbPasswordRepeat.Text.Length > 4)
            {
                lbPasswordRepeat.Text = lbPasswordRepeat.Text.Substring(0, 4);
            }
            else
            {
                if (IsPasswordsMatch())
                {
                    imgRepeatPassChecked.Source = "CheckedIcon";
                }
                else
                {
                    imgRepeatPassChecked.Source = null;
                }
                IsAcceptButtonEnable();
            }
        }

        private void LbPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeFontSize(sender);
            if (!String.IsNullOrEmpty(lbPassword.Text) && lbPassword.Text.Length > 4)
            {
                lbPassword.Text = lbPassword.Text.Substring(0, 4);
            }
            else
            {
                // The first field's check icon appears only at exactly four characters, whatever
                // the repeat field holds.
                if (!String.IsNullOrEmpty(lbPassword.Text) && lbPassword.Text.Length == 4)
                {
                    imgPassChecked.Source = "CheckedIcon";
                }
                else
                {
                    imgPassChecked.Source = null;
                }
                // The match icon is refreshed here too, because editing the first field can make
                // or break a match with a repeat already typed.
                if (IsPasswordsMatch())
                {
                    imgRepeatPassChecked.Source = "CheckedIcon";
                }
                else
                {
                    imgRepeatPassChecked.Source = null;
                }
                IsAcceptButtonEnable();
            }
        }

        /// <summary>
        /// Entered digits show at 25 points, and the empty field drops back to the platform's small
        /// size for the placeholder. When Text is null, `null &gt; 0` is false, so it counts as
        /// empty.
        /// </summary>
        private void ChangeFontSize(object sender)
        {
            Entry entry = sender as Entry;
            if (entry != null)
            {
                if (entry.Text?.Length > 0)
                {
                    entry.FontSize = 25;
                }
                else
                {
                    entry.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry));
                }
            }
        }

        private void IsAcceptButtonEnable()
        {
            if (IsPasswordsMatch())
            {
                btnAccept.Opacity = 1;
            }
            else
            {
                btnAccept.Opacity = 0.7;
            }
        }

        /// <summary>
        /// True only when the password is exactly four characters and the repeat equals it, e.g.
        /// "1234"/"1234" → true, "123"/"123" → false.
        /// </summary>
        private bool IsPasswordsMatch()
        {
            return !String.IsNullOrEmpty(lbPassword.Text) && !String.IsNullOrEmpty(lbPassword.Text) &&
                       lbPassword.Text.Length == 4 && lbPassword.Text == lbPasswordRepeat.Text;
        }
    }
}
