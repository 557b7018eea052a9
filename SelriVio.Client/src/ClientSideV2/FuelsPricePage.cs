/*
 * Shows fuel types and prices as a bordered table after asking a service to refresh them for the
 * car's map position. The constructor starts CheckPrices without awaiting it. CheckPrices shows a
 * spinner in gridMain and awaits MFService.RefreshFuelList with the coordinates of
 * App.Instance.mapPage.CarLocation. It then removes the spinner and calls Initialize, even if the
 * refresh threw. Initialize reads the shared MFData.FuelTypes: when it is null or empty,
 * ShowNoDataLabel replaces gridMain's children with a translated message. Otherwise ShowPrices
 * builds a new Grid table inside slMain.
 */
using System;
using System.Linq;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
	public partial class FuelsPricePage :TrackedPage
	{
		public FuelsPricePage()
		{
			InitializeComponent();
			CheckPrices();
		}

		void Initialize(bool showNodata = false)
		{
			if((MFData.FuelTypes?.Count ?? 0) == 0)
			{
				 ShowNoDataLabel();
				return;
			}

			ShowPrices();
		}

		void ShowPrices()
		{
			var grdMain = new Grid
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				RowSpacing = 0,
				ColumnSpacing = 0,
			};
			slMain.Children.Add(grdMain);
			// Seven columns in all. The even columns (0, 2, 4, 6) are 1-unit absolute columns for
			// the vertical border lines. The odd columns hold the order number (auto width), then
			// the fuel name and the price, which split the remaining width equally at 0.5 star
			// each.
			grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
			grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }); //"Номер"
			grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
			grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }); //"Топливо"
			grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
			grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }); //"Цена"
			grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });

			// Numbers the displayed rows from 1, in the order of MFData.FuelTypes.
			var orderNum = 1;
			foreach (var fuel in MFData.FuelTypes)
			{
				// Each fuel adds two auto-height rows: one for the horizontal separator above it
				// and one for its content. With 3 fuels, rows 0, 2 and 4 are separators, rows 1, 3
				// and 5 hold content, and row 6 gets the closing line.
				grdMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				// Горизонтальная линия начала таблицы
				var line = new BoxView
				{
					BackgroundColor = Color.LightGray,
					HeightRequest = 1,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				grdMain.Children.Add(line);
				// RowDefinitions.Count - 1 is the row just added, so each element lands in the
				// newest row.
				Grid.SetRow(line, grdMain.RowDefinitions.Count - 1);
				// A span of 7 covers every column, so the separator runs the full width of the
				// table.
				Grid.SetColumnSpan(line, 7);

				grdMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				// Вертикальная линия начала таблицы
				line = GetVerticalLine();
				grdMain.Children.Add(line);
				Grid.SetRow(line, grdMain.RowDefinitions.Count - 1);
				Grid.SetColumn(line, 0);
				line = GetVerticalLine();
				grdMain.Children.Add(line);
				Grid.SetRow(line, grdMain.RowDefinitions.Count - 1);
				Grid.SetColumn(line, 2);
				line = GetVerticalLine();
				grdMain.Children.Add(line);
				Grid.SetRow(line, grdMain.RowDefinitions.Count - 1);
				Grid.SetColumn(line, 4);
				line = GetVerticalLine();
				grdMain.Children.Add(line);
				Grid.SetRow(line, grdMain.RowDefinitions.Count - 1);
				Grid.SetColumn(line, 6);

				var lblOrder = new Label
				{
					Text = orderNum.ToString(),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 16,
					TextColor = Color.Black,
					Margin = new Thickness( 10, 0, 10, 0)
				};
				grdMain.Children.Add(lblOrder);
				Grid.SetRow(lblOrder, grdMain.RowDefinitions.Count - 1);
				Grid.SetColumn(lblOrder, 1);

				var lblFuel = new Label
				{
					Text = fuel.Name,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 16,
					TextColor = Color.Black,
				};
				grdMain.Children.Add(lblFuel);
				Grid.SetRow(lblFuel, grdMain.RowDefinitions.Count - 1);
				Grid.SetColumn(lblFuel, 3);

				var lblPrice = new Label
				{
					Text = (fuel.Price.ToString()??"-") +" "+ MFData.FuelCurrency,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 16,
					TextColor = Color.Black,
					FontAttributes = FontAttributes.Bold
				};
				grdMain.Children.Add(lblPrice);
				Grid.SetRow(lblPrice, grdMain.RowDefinitions.Count - 1);
				Grid.SetColumn(lblPrice, 5);

				orderNum++;
			}

			// Горизонтальная линия конца таблицы
			grdMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			var lastLine = new BoxView
			{
				BackgroundColor = Color.LightGray,
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			grdMain.Children.Add(lastLine);
			Grid.SetRow(lastLine, grdMain.RowDefinitions.Count - 1);
			Grid.SetColumnSpan(lastLine, 7);
		}


		/// <summary>
		/// The line is 1 unit wide and, with no height request, stretches to the height of the row
		/// it is placed in.
		/// </summary>
		BoxView GetVerticalLine()
		{
			return new BoxView
			{
				BackgroundColor = Color.LightGray,
				WidthRequest = 1,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

		}

		/// <summary>
		/// The constructor calls this without awaiting it, so the page appears first and the table
		/// is built once the refresh finishes.
		/// </summary>
		async void CheckPrices()
		{
			var spinner = new ActivityIndicator
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = true,
				Color = Color.Green
			};
			gridMain.Children.Add(spinner);
			spinner.IsRunning = true;

			try
			{
				// The empty catch lets a failed refresh still reach Initialize. Initialize then
				// shows whatever MFData.FuelTypes already holds, or the no-data label.
				await MFService.RefreshFuelList(App.Instance.mapPage.CarLocation.Latitude, App.Instance.mapPage.CarLocation.Longitude);

			}
			catch
			{
			}
			finally
			{
                // Removes the first ActivityIndicator in gridMain, which is the spinner added
                // above. It runs in finally, so the spinner also goes away when the refresh
                // throws.
                gridMain.Children.Remove(gridMain.Children.FirstOrDefault(x => x is ActivityIndicator));
			}
			Initialize(true);
		}

		private void ShowNoDataLabel()
		{
			// Clearing first leaves the message as the only child of gridMain.
			gridMain.Children.Clear();
			gridMain.Children.Add(
				new Label
				{
					Text = "mapareas-nofuelpricescaption".Translate(),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 15,
					TextColor = Color.Black,
					HorizontalTextAlignment = TextAlignment.Center
				}
			);
		}
	}
}
