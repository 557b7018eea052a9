/*
 * Builds a list of company cars as tappable cards and moves a check mark to whichever card the
 * user taps. SetContent runs once from the constructor, after the XAML is loaded. It turns each
 * car from GetCars into a Frame holding a two-column Grid, with a label in the star-sized column
 * and an image in the fixed 50-unit column. CustomLabel carries the CompanyCar so the tap handler
 * can get from the tapped Frame back to its car. CarSelected depends on this layout: each child of
 * slContent is a Frame whose Grid holds the label first and the image last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelriVio.Client;
using SelriVio.Client.Helpers;
using SelriVio.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
	/// <summary>
	/// A Label that keeps a reference to the car it displays, so the car can be recovered from the
	/// visual tree.
	/// </summary>
	public class CustomLabel : Label
	{
		public CompanyCar Car { get; set; }
	}

	public class CompanyCar
	{
		public string Number { get; set; }
		public bool IsCurrent { get; set; }
		public string Model { get; set; }
		public string Id { get; set; }
	}

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompanyCarsPage : ContentPage
	{
		public CompanyCarsPage()
		{
			InitializeComponent();
			SetContent();
		}

		/// <summary>
		/// Returns a fixed list, and the entry with IsCurrent set is the card that starts with the
		/// check mark.
		/// </summary>
		List<CompanyCar> GetCars()
		{
			return new List<CompanyCar>
			{
				new CompanyCar { Model = "Audi SX", Number = "c2fed22" },
				new CompanyCar { Model = "Audi AX", Number = "c2fed33", IsCurrent = true },
				new CompanyCar { Model = "Audi BX", Number = "c2fed44" },
				new CompanyCar { Model = "Audi WX", Number = "c2fed55" },
				new CompanyCar { Model = "Audi QX", Number = "c2fed66" },
				new CompanyCar { Model = "Audi QX", Number = "c2fed66" },
				new CompanyCar { Model = "Audi QX", Number = "c2fed66" },
				new CompanyCar { Model = "Audi QX", Number = "c2fed66" }
			};
		}

		void SetContent()
		{
			var cars = GetCars();
			if (cars == null) return;
			slContent.Spacing = 20;
			foreach (var car in cars)
			{
				var frame = new Frame()
				{
					BackgroundColor = Color.FromRgb(242, 242, 242),
					CornerRadius = 5,
					Margin = new Thickness(15, 10, 15, 10)
				};
				var grdContent = new Grid
				{
					ColumnDefinitions =
					{
						new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)},
						new ColumnDefinition(){Width =50}
					}
				};
				var lblCar = new CustomLabel {
					Car = car,
					Text = car.Model + ": " + car.Number,
					FontSize = 16
				};
				// Only the current car gets an icon source. Other cards still get an empty image
				// of the same size, so every card has an Image that CarSelected can set later.
				Image imgVerified = new Image()
				{
					Source = car.IsCurrent ? "CheckedIcon" : null,
					HeightRequest = 20,
					WidthRequest = 20,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				// Add order matters: CarSelected finds the label with FirstOrDefault and the image
				// with LastOrDefault.
				grdContent.Children.Add(lblCar);
				grdContent.Children.Add(imgVerified);
				Grid.SetColumn(lblCar, 0);
				Grid.SetColumn(imgVerified, 1);
				frame.Content = grdContent;
				slContent.Children.Add(frame);
				// Each frame gets its own recognizer, but all of them call CarSelected, where
				// sender is the tapped Frame.
				var tapFrame = new TapGestureRecognizer();
				tapFrame.Tapped += CarSelected;
				frame.GestureRecognizers.Add(tapFrame);
			}
		}

		/// <summary>
		/// Plays the tap feedback first, then clears the icon on every card and sets it on the
		/// tapped one, so only one card shows the check mark.
		/// </summary>
		async void CarSelected(object sender, EventArgs e)
		{
			await UIHelper.GrayOnButtonTapped(sender, e);
			var frame = sender as Frame;
			// The loop variable is typed Frame, so each child of slContent is cast to Frame.
			foreach (Frame lblCar in slContent.Children)
			{
				var chk = (lblCar.Content as Grid)?.Children.LastOrDefault() as Image;
				if (frame == lblCar) {
					chk.Source = "CheckedIcon";
				}
				else
				{
					chk.Source = null;
				}
			}

			// The first grid child is the CustomLabel added in SetContent, and its Car property is
			// the chosen car.
			var car = (frame.Content as Grid)?.Children.FirstOrDefault() as CustomLabel;
			var carid = car?.Car;
		}
	}

}
