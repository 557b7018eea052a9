/*
 * Edits and saves the active client's first name, surname, email, notification consent, app
 * language and avatar. Setup wires every handler and, outside registration mode, fills the fields
 * from the shared MFData.ActiveClient. Each text edit re-runs Validate, which only dims or
 * brightens the accept button. Accept copies the fields and any newly picked photo into
 * ActiveClient, then either opens the password page during registration or sends the changes
 * through MFService.ClientChangeData.
 */
using System;
using System.Linq;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.Helpers;
using SelriVio.Client.IHelpers;
using SelriVio.Core;
using static SelriVio.Core.Common.Settings;
using SelriVio.Core.Helper;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : SelriVio.Client.IHelpers.GoogleAnalHelper.TrackedPage
    {
        /// <summary>
        /// clientPhoto is the last picked media file; clientPhotoArray holds the bytes shown in the
        /// avatar, possibly resized, which accept later stores on the client.
        /// </summary>
        MediaFile clientPhoto;
        byte[] clientPhotoArray;
        /// <summary>
        /// When true the fields start empty and accept moves on to the password page instead of
        /// updating the server.
        /// </summary>
        bool isRegistration;
        public override string Tag{get{return "Страница настроек";}}
        /// <summary>
        /// InitializeComponent must run before SetContent, because SetContent reads and wires the
        /// named XAML controls.
        /// </summary>
        public SettingsPage(bool _isRegistration = false)
        {
            isRegistration = _isRegistration;
            InitializeComponent();
            SetContent();
        }

        public SettingsPage()
        {
            isRegistration = false;
            InitializeComponent();
            SetContent();
        }
        void SetContent()
        {
            // The button starts at 0.7, the same dimmed opacity TbName_TextChanged uses when
            // Validate fails; it stays clickable and the click handler checks again.
            btnAccept.WidthRequest = StaticDeviceInfo.Width * 0.7;
            btnAccept.Opacity = 0.7;
            // For organisation accounts the personal and notification controls are hidden, and
            // Validate then always passes.
            lbPersonalData.IsVisible = !MFService.IsOrg;

            tbName.Keyboard = tbSurname.Keyboard = Keyboard.Text;
            // Handlers on one event run in the order they were added, so the letters-only filter
            // runs before TbName_TextChanged recomputes opacity.
            tbName.TextChanged += TextValidation.TextOnlyLetters_Changed;
            tbName.TextChanged += TbName_TextChanged;
            tbName.IsVisible = !MFService.IsOrg;
            tbSurname.TextChanged += TextValidation.TextOnlyLetters_Changed;
            tbSurname.TextChanged += TbName_TextChanged;
            tbSurname.IsVisible = !MFService.IsOrg;
            tbEmail.TextChanged += TbName_TextChanged;
            tbEmail.IsVisible = !MFService.IsOrg;

            lbNotifications.IsVisible = !MFService.IsOrg;
            lbSendNotification.IsVisible = !MFService.IsOrg;
            swSendNotification.Toggled += SwSendNotification_Toggled;
            swSendNotification.IsVisible = !MFService.IsOrg;

            btnAccept.Clicked += BtnAccept_Clicked;

            //Avatar
			if (MFData.ActiveClient?.Photo != null)
			{
                // The lambda builds a fresh stream on each read, so the image can be reloaded from
                // the same byte array.
                imgAvatar.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(MFData.ActiveClient?.Photo));
				// A -10 margin lets a real photo extend past its frame, while the placeholder gets
				// a 20 inset.
				imgAvatar.Margin = imgAvatarMask.Margin = new Thickness(-10);
			}
			else
			{
                imgAvatar.Margin = new Thickness(20);
			}

            
            //Data
			if (!isRegistration)
			{
                tbName.Text = MFData.ActiveClient.FirstName;
                tbSurname.Text = MFData.ActiveClient.LastName;
                tbEmail.Text = MFData.ActiveClient.Email;
                // Toggled is already subscribed, so setting true here runs
                // SwSendNotification_Toggled and can start push registration.
                swSendNotification.IsToggled = MFData.ActiveClient.AllowMessages;
			}
			
            //Tap avatar
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += ImageButton_Clicked;
            imgAvatar.GestureRecognizers.Add(tap);
            // The one recognizer is added to both the image and its mask, so a tap on either opens
            // the picker.
            imgAvatarMask.GestureRecognizers.Add(tap);

            //Languages
			if (MFService.Languages?.Count > 0)
			{
                for (int i = 0; i < MFService.Languages.Count; i++)
                {
                    // Items follow the MFService.Languages order, so a picker index equals the
                    // list index that IndexOf returns.
                    pkrLanguage.PickerControl.Items.Add(MFService.Languages[i].LangName);
                }
                if (MFData.CurrentAppLanguage != null)
                {
                    // If the current language is not in the list, IndexOf gives -1 and nothing is
                    // selected.
                    pkrLanguage.PickerControl.SelectedIndex
                    = MFService.Languages.IndexOf(MFData.CurrentAppLanguage);
                }
			}
            // This is subscribed after the initial selection, so the startup SelectedIndex does
            // not trigger a culture change.
            pkrLanguage.PickerControl.SelectedIndexChanged += PickerLanguage_SelectedIndexChanged;
            pkrLanguage.PickerControl.WidthRequest = pkrLanguage.WidthRequest = StaticDeviceInfo.Width - 60;

            UpdateTranslations();
		}

        void UpdateTranslations()
		{
            lbPersonalData.Text = "settings-personaldata".Translate();
			lbAppLanguage.Text = "registration-applanguage".Translate();
			lbNotifications.Text = "settings-notifications".Translate();
			lbSendNotification.Text = "settings-sendnotifications".Translate();
			btnAccept.Text = "dialog-accept".Translate();
			tbName.Placeholder = "settings-enterfirstname".Translate();
			tbSurname.Placeholder = "settings-enterlastname".Translate();
			tbEmail.Placeholder = "settings-enteremail".Translate();
			Title = "settings-title".Translate();
			// Other open pages are re-translated too; the null-conditional calls skip any that do
			// not exist.
			App.Instance?.SetNavigationTitle("settings-title".Translate());
			App.Instance?.mapPage?.UpdateTranslations();
			App.Instance?.mapPage?.OrderDetailInfo?.UpdateTranslations();
			MasterPage.Instance?.UpdateTranslations();
		}

        async void PickerLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            indicator.IsVisible = indicator.IsRunning = true;
            // Maps the shown name back to its LangReduction code; with no match the code is null,
            // the culture stays and only the indicator is reset.
            string langCode = MFService.Languages.FirstOrDefault(x => x.LangName == pkrLanguage.PickerControl.SelectedItem.ToString())?.LangReduction;
            if (!string.IsNullOrEmpty(langCode))
			{
				await MFData.SetCurrentCulture(langCode);
                UpdateTranslations();
			}
			indicator.IsVisible = indicator.IsRunning = false;
		}

        void TbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnAccept.Opacity = Validate() ? 1 : 0.7;
        }

        async void SwSendNotification_Toggled(object sender, ToggledEventArgs e)
        {
            // For example, the first switch-on calls Register; if it returns false, PushRequested
            // is set and the switch flips back off. The next switch-on only shows the alert and
            // flips off again.
            if (e.Value && !AppState.PushRegistered)
            {
                if (AppState.PushRequested)
                {
                    await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), "settings-pushsettings".Translate(), "dialog-ok".Translate());
                }
                else
                {
                     var isAllowed = await DependencyService.Get<IPushNotificationsHelper>().Register();
                    AppState.PushRegistered = isAllowed;
                    AppState.PushRequested = true;
                }
                AppState.Save();
                // The &= clears the switch when registration failed; that change fires Toggled
                // with Value false, which the first check ignores.
                swSendNotification.IsToggled &= AppState.PushRegistered;
            }
        }

        async void BtnAccept_Clicked(object sender, EventArgs e)
        {
            if (!Validate()) { return; }

            MFData.ActiveClient.FirstName = tbName.Text;
            MFData.ActiveClient.LastName = tbSurname.Text;
            MFData.ActiveClient.Email = tbEmail.Text;
            MFData.ActiveClient.AllowMessages = swSendNotification.IsToggled;
            // The language comes from MFData.CurrentAppLang rather than from a control on this
            // page.
            MFData.ActiveClient.AppLang = MFData.CurrentAppLang;
            try
            {
				// The stored photo is replaced only when a new one was picked on this page.
				if (clientPhotoArray != null)
				{
                    MFData.ActiveClient.Photo = clientPhotoArray;
				}
            }
            catch { }

            // During registration the edits stay on ActiveClient without being sent, and the flow
            // continues on the password page.
            if (isRegistration)
            {
                App.NavPage.Title = "settings-password".Translate();
                App.NavPage.Push(new PaswordPage());
            }
            else
            {
                string updateError = await MFService.ClientChangeData();
                // A non-empty string means the update failed; the message is shown and the page
                // stays open.
                if (!string.IsNullOrEmpty(updateError))
                {
                    await Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), updateError, "dialog-ok".Translate());
                    return;
                }
                else
                {
                    // If the main page is already the root, only a confirmation is shown;
                    // otherwise the root becomes a new MainPage reusing the existing map page, and
                    // the login time is recorded.
                    if (Application.Current.MainPage is MainPage)
                    {
                        await Application.Current.MainPage.DisplayAlert("", "settings-successupdate".Translate(), "dialog-ok".Translate());
                    }
                    else
                    {
                        Application.Current.MainPage = new MainPage(App.Instance.mapPage);
                        MFData.ActiveClient.LogInDate = DateTime.Now;
                    }
                    if (MainPage.Instance.masterPage != null)
                    {
                        MainPage.Instance.masterPage.UpdateInfo();
                    }
                }

            }
        }

        bool Validate()
        {
            // For example, with name "Ann", surname "Lee" and an email that fails IsValidEmail,
            // the result is false; organisations always pass.
            return MFService.IsOrg ? true :
                 !string.IsNullOrEmpty(tbName.Text)
              && !string.IsNullOrEmpty(tbSurname.Text)
              && TextValidation.IsValidEmail(tbEmail.Text);
        }

        async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // A null result makes SetNewPhoto return, keeping the current avatar and bytes.
            clientPhoto = await MediaHelper.GetMedia();
            SetNewPhoto();
        }

        void SetNewPhoto()
        {
            if (clientPhoto == null)
            { return; }

            var stream = new System.IO.MemoryStream();
            using (var photoStream = clientPhoto.GetStream())
                photoStream.CopyTo(stream);
            // On Android, a photo over 50000 bytes, say 120000, is resized to 300 by 300 through
            // IMediaHelper. If resizing returns null, the previous avatar is kept.
            if (Device.RuntimePlatform == "Android")
            {
                if (stream?.ToArray()?.Length > 50000)
                {
                    var array = DependencyService.Get<IMediaHelper>().ResizeImage(stream.ToArray(), 300, 300);
                    if (array == null) { return; }
                    stream = new System.IO.MemoryStream(array);
                }
            }

            // The bytes displayed are the same ones accept will save.
            imgAvatar.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(stream.ToArray()));
            clientPhotoArray = stream.ToArray();
        }

	}
}
