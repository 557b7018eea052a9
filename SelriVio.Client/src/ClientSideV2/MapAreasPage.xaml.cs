/*
 * Shows a table of delivery prices for each custom map area, plus a switch that decides whether
 * areas are shown on the map. The constructor loads the XAML layout and then calls Initialize,
 * which checks MapPage.CustomAreas. If the check fails, the page content is replaced by a
 * translated message. Otherwise Initialize wires the switch to Settings.ShowMapAreas, sets the
 * captions and builds the price grid into slMain. Toggling the switch saves the setting and sets
 * MapPage.NeedRefreshMapAreas.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Core;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.Helpers;
using SelriVio.Client.IHelpers.GoogleAnalHelper;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapAreasPage : TrackedPage
    {
        public MapAreasPage()
        {
            InitializeComponent();

            Initialize();
        }

        private void Initialize()
        {
            // Clearing gridMain removes the XAML controls, so the switch, captions and price table
            // are never set up on this path, and the method returns early.
            if (!IsAreasExistInCurrentRegion())
            {
                gridMain.Children.Clear();

                gridMain.Children.Add(new Label
                {
                    Text = ("mapareas-noareascaption").Translate(),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 15,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center
                });

                return;
            }

            // The initial value is assigned before the handler is attached, so loading the stored
            // setting does not trigger a write back to Settings or set the refresh flag.
            swShowMapAreas.IsToggled = Settings.ShowMapAreas;
            swShowMapAreas.Toggled += SwShowMapAreas_Toggled;

            lbShowMapAreas.Text = ("mapareas-showmapareas").Translate();

            lbCaption.Text = ("mapareas-pricescaption").Translate();

            ShowPrices();
        }

        private void ShowPrices()
        {
            Grid grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            slMain.Children.Add(grid);

            // There are five columns: 1-unit line columns at indexes 0, 2 and 4, with two equal
            // star columns between them for the color swatch (1) and the price (3).
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });

            // Each area adds two auto-height rows: a full-width separator row, then a content row.
            // For example, three areas give six rows, and the closing line below makes seven.
            foreach (CustomArea area in MapPage.CustomAreas)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                var topLine = new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                grid.Children.Add(topLine);

                // Count - 1 is the index of the row added just above, so each child lands in the
                // newest row.
                Grid.SetRow(topLine, grid.RowDefinitions.Count - 1);
                Grid.SetColumnSpan(topLine, 5);

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                // A new BoxView is needed for each column, because one view instance can only sit
                // in one place in the grid.
                var vertLine = GetVerticalLine();

                grid.Children.Add(vertLine);

                Grid.SetRow(vertLine, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(vertLine, 0);

                vertLine = GetVerticalLine();

                grid.Children.Add(vertLine);

                Grid.SetRow(vertLine, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(vertLine, 2);

                vertLine = GetVerticalLine();

                grid.Children.Add(vertLine);

                Grid.SetRow(vertLine, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(vertLine, 4);

                var boxView = new BoxView
                {
                    BackgroundColor = area.FillColor,
                    Margin = new Thickness(30, 20, 30, 20)
                };

                grid.Children.Add(boxView);

                Grid.SetRow(boxView, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(boxView, 1);

                // A null DeliveryPrice is shown as a dash, so the cell still reads as a dash
                // followed by the currency.
                var label = new Label
                {
                    Text = (area.ServerData.DeliveryPrice != null ? $"{area.ServerData.DeliveryPrice}" : "-") + $" {MFData.FuelCurrency}",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 16,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold
                };

                grid.Children.Add(label);

                Grid.SetRow(label, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(label, 3);
            }

            // The closing separator goes below the last content row, so every content row has a
            // line above and below it.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var bottomLine = new BoxView
            {
                BackgroundColor = Color.LightGray,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            grid.Children.Add(bottomLine);

            Grid.SetRow(bottomLine, grid.RowDefinitions.Count - 1);
            Grid.SetColumnSpan(bottomLine, 5);
        }

        /// <summary>
        /// Creates a 1-unit-wide light gray bar that stretches to the height of its auto row.
        /// </summary>
        private BoxView GetVerticalLine()
        {
            return new BoxView
            {
                BackgroundColor = Color.LightGray,
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
        }

        private void SwShowMapAreas_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.ShowMapAreas = swShowMapAreas.IsToggled;

            MapPage.NeedRefreshMapAreas = true;
        }

        /// <summary>
        /// Returns false when the list is null or empty, when any area has null or empty
        /// OuterPoints, or when any exception is thrown. One bad area therefore hides the whole
        /// price table.
        /// </summary>
        private bool IsAreasExistInCurrentRegion()
        {
            try
            {
                List<CustomArea> areas = MapPage.CustomAreas;

                if (areas == null
                    || areas.Count == 0)
                {
                    return false;
                }

                // A non-null result from FirstOrDefault means at least one area has no outline
                // points.
                if (areas.FirstOrDefault(x => x.OuterPoints == null
                                             || x.OuterPoints.Count == 0) != null)
                {
                    return false;
                }

                return true;
            }
            catch { return false; }
        }
    }
}
