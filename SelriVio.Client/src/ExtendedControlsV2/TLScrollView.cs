/*
 * Setting ItemsSource or ItemTemplate clears the inner StackLayout and fills it again, giving each
 * new view its item as BindingContext. Only a new assignment rebuilds the views; changes inside
 * the collection are not watched. On each scroll it counts the children whose middle lies before
 * the scroll offset, and raises IndexChanged when that count differs from the last one.
 */
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControlsV2
{
    /// <summary>
    /// A scrolling list that builds one view from ItemTemplate (a ViewCell) for each item of
    /// ItemsSource, and reports the index of the item scrolled to.
    /// </summary>
    public class TLScrollView : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TLScrollView), null, propertyChanged: (b, o, n) => ((TLScrollView)b).Render());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TLScrollView), null, propertyChanged: (b, o, n) => ((TLScrollView)b).Render());

        readonly StackLayout items = new StackLayout { Spacing = 0 };
        /// <summary>
        /// Last index reported; Render sets it back to 0 without raising IndexChanged.
        /// </summary>
        int index;

        public event Action<int> IndexChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public TLScrollView()
        {
            Content = items;
            Scrolled += (s, e) =>
            {
                var position = Orientation == ScrollOrientation.Horizontal ? e.ScrollX : e.ScrollY;
                // Example, horizontal, children 300 wide at X 0, 300 and 600: at ScrollX 350 the
                // middles 150 and 450 leave one child before the offset, so the index becomes 1.
                var shown = items.Children.TakeWhile(v => (Orientation == ScrollOrientation.Horizontal ? v.X + v.Width / 2 : v.Y + v.Height / 2) < position).Count();
                if (shown != index)
                    IndexChanged?.Invoke(index = shown);
            };
        }

        void Render()
        {
            // Orientation is read only here, so changing it after the items are built leaves the
            // stack's direction as it was.
            items.Orientation = Orientation == ScrollOrientation.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
            items.Children.Clear();
            index = 0;
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                // The template has to produce a ViewCell, or this cast throws.
                var view = ((ViewCell)ItemTemplate.CreateContent()).View;
                view.BindingContext = item;
                items.Children.Add(view);
            }
        }
    }
}
