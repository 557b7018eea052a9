/*
 * Shows the support phone number with a call button when Data.SupportPhone is set, or otherwise
 * replaces the layout with a translated no-phone message. A click dials the number through the
 * platform's IAPIHelper.
 */
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : TrackedPage
    {
        public override string Tag => "Служба Поддержки";
        public SupportPage()
        {
            InitializeComponent ();
            // Must run after InitializeComponent, because lbCall, btnCall and slMain only exist
            // once the XAML is loaded.
            Initialize();
        }
        private void Initialize()
        {
            if (!string.IsNullOrEmpty(Data.SupportPhone))
            {
                lbCall.Text = Data.SupportPhone;
                btnCall.Text = "support-call".Translate();
                // Sets the button to 60% of the device width, for example 400 gives 240.
                btnCall.WidthRequest = StaticDeviceInfo.Width * 0.6;

                btnCall.Clicked += BtnCall_Clicked;
            }
            else
            {
                // Clears the call controls from view, and the click handler is never attached on
                // this path.
                slMain.Children.Clear();
                slMain.Children.Add(new Label { Text = "support-nophone".Translate(), FontSize = 15, TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand });
            }
        }

        private void BtnCall_Clicked(object sender, EventArgs e)
        {
            // Reads Data.SupportPhone again at click time rather than the text shown in lbCall.
            DependencyService.Get<IAPIHelper>().Call(Data.SupportPhone);
        }
    }
}
