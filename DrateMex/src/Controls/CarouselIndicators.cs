/*
 * Row of dots under a carousel: one per page of ItemsSource, the dot of Position drawn with
 * SelectedIndicator. Tapping a dot runs SelectedPage with that page's index.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class CarouselIndicators : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CarouselIndicators), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicators)bindable).CreateIndicators());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselIndicators), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicators)bindable).RefereshIndicators((int)newValue));

        public static readonly BindableProperty SelectedPageProperty =
            BindableProperty.Create(nameof(SelectedPage), typeof(ICommand), typeof(CarouselIndicators));

        public static readonly BindableProperty SelectedIndicatorProperty =
            BindableProperty.Create(nameof(SelectedIndicator), typeof(string), typeof(CarouselIndicators));

        public static readonly BindableProperty UnselectedIndicatorProperty =
            BindableProperty.Create(nameof(UnselectedIndicator), typeof(string), typeof(CarouselIndicators));

        public static readonly BindableProperty IndicatorWidthProperty =
            BindableProperty.Create(nameof(IndicatorWidth), typeof(double), typeof(CarouselIndicators), 16.0);

        public static readonly BindableProperty IndicatorHeightProperty =
            BindableProperty.Create(nameof(IndicatorHeight), typeof(double), typeof(CarouselIndicators), 16.0);

        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public ICommand SelectedPage
        {
            get => (ICommand)GetValue(SelectedPageProperty);
            set => SetValue(SelectedPageProperty, value);
        }

        public string SelectedIndicator
        {
            get => (string)GetValue(SelectedIndicatorProperty);
            set => SetValue(SelectedIndicatorProperty, value);
        }

        public string UnselectedIndicator
        {
            get => (string)GetValue(UnselectedIndicatorProperty);
            set => SetValue(UnselectedIndicatorProperty, value);
        }

        public double IndicatorWidth
        {
            get => (double)GetValue(IndicatorWidthProperty);
            set => SetValue(IndicatorWidthProperty, value);
        }

        public double IndicatorHeight
        {
            get => (double)GetValue(IndicatorHeightProperty);
            set => SetValue(IndicatorHeightProperty, value);
        }

        /// <summary>
        /// Draws the dot of the given page as selected and every other one as unselected.
        /// </summary>
        public void RefereshIndicators(int position)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                ((Image)Children[i]).Source = i == position ? SelectedIndicator : UnselectedIndicator;
            }
        }

        private void CreateIndicators()
        {
            Children.Clear();
            var count = ItemsSource?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                var index = i;
                var dot = new Image { WidthRequest = IndicatorWidth, HeightRequest = IndicatorHeight };
                dot.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => SelectedPage?.Execute(index))
                });
                Children.Add(dot);
            }
            RefereshIndicators(Position);
        }
    }
}
