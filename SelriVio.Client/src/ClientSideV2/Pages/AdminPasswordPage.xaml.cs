/*
 * A popup that asks for an admin password. When OK is pressed, Result is set to whether the typed
 * text equals a fixed string, and then every open popup is closed, so callers should read Result
 * only after the popup is gone.
 */
using SelriVio.Client.ClientSide;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Core;
namespace SelriVio.Client.ClientSideV2.Pages
{
    public partial class AdminPasswordPopup
    {
        public AdminPasswordPopup()
        {
            InitializeComponent();
            SetContent();
        }
        public bool Result { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The box is cleared each time the popup is shown, so an earlier entry never carries
            // over.
            pwdTextBox.Text = "";
        }

        private void SetContent()
        {
            lbPasswordCaption.Text = "admin-inputpassword".Translate();
            btnOk.Text = "dialog-ok".Translate();
            Result = false;
            btnOk.Clicked += (sender, e) =>
            {
                Result = pwdTextBox.Text == "ADMIN_PASSWORD_PLACEHOLDER";
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.PopAllAsync(true);
                });
            };
        }
    }
}
