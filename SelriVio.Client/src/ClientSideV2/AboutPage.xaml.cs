/*
 * Shows the about page: the web view loads the configured about URL, or, if none is set, the grid
 * shows a centred translated no-data label instead.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Core;
using SelriVio.Client.IHelpers.GoogleAnalHelper;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : TrackedPage
    {
        public override string Tag { get { return "О нас"; } }
        public AboutPage()
		{
			InitializeComponent ();

            // Must follow InitializeComponent, because wv and gridMain are only set once the XAML
            // has loaded.
            Initialize();
		}

        private void Initialize()
        {
            if(!String.IsNullOrEmpty(Data.AboutUrl))
            {
                wv.Source = Data.AboutUrl;
            }
            else
            {
                // Clearing first removes the web view, so the label becomes the grid's only child.
                gridMain.Children.Clear();

                gridMain.Children.Add(
                    new Label
                    {
                        Text = "about-nodata".Translate(),
                        FontSize = 15,
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                    });
            }
        }
	}
}
