/*
 * Builds, in code, the row layout for event entries of CockpitEventValuePage. Each row is a
 * four-column grid holding a state icon, a state text, the event name above its description, and
 * an event code, followed by a thin separator line. Values come from bindings to EventState,
 * EventName, EventDescription and EventCode on each row's item. Three of these bindings pass
 * through converters that FindConverter looks up by resource key. Colours are set as dynamic
 * resources, so they follow later resource changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    public partial class CockpitEventValuePage : ContentView
    {
        /// <summary>
        /// Each read yields a new DataTemplate whose factory calls CreateEventValueItem, so every
        /// realized row gets its own view tree.
        /// </summary>
        private DataTemplate EventValueItemTemplate => new DataTemplate(CreateEventValueItem);

        // Row templates of the two lists built in InitializeComponent: active events and the event log.
        private object LoadActiveEventTemplate() => LoadDataTemplate();

        /// <summary>
        /// Returns one built row view rather than a template, and each call creates a fresh tree.
        /// </summary>
        private object LoadEventLogTemplate() => CreateEventValueItem();

        private View CreateEventValueItem()
        {
            var root = new StackLayout
            {
                Spacing = 0d,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Star widths 1:1:3:1 split the row into sixths. At 360 units wide that gives 60, 60,
            // 180 and 60, so the name and description column gets half.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 0d,
                ColumnSpacing = 0d,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The icon stays in column 0 by default. The 40-unit bottom margin here and on the
            // other cells keeps space below each row's content.
            var stateIcon = new Image
            {
                HeightRequest = 24d,
                WidthRequest = 24d,
                Margin = new Thickness(16d, 0d, 10d, 40d),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // If the key is not found, FindConverter returns null, and the binding passes
            // EventState through unconverted.
            stateIcon.SetBinding(Image.SourceProperty, new Binding("EventState", converter: FindConverter("EventStateToIconConverter")));
            grid.Children.Add(stateIcon);

            var stateLabel = new Label
            {
                Margin = new Thickness(0d, 0d, 10d, 40d),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            stateLabel.SetBinding(Label.TextProperty, new Binding("EventState", converter: FindConverter("EventStateConverter")));
            stateLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(stateLabel, 1);
            grid.Children.Add(stateLabel);

            // Stacks the name above the description inside the wide third column.
            var textStack = new StackLayout
            {
                Spacing = 0d,
                Margin = new Thickness(0d, 0d, 10d, 0d),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(textStack, 2);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("EventName"));
            nameLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            textStack.Children.Add(nameLabel);

            var descriptionLabel = new Label
            {
                Margin = new Thickness(0d, 0d, 0d, 40d),
                MaxLines = 7,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("EventDescription"));
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(descriptionLabel, 2);
            textStack.Children.Add(descriptionLabel);

            grid.Children.Add(textStack);

            var codeLabel = new Label
            {
                Margin = new Thickness(0d, 0d, 10d, 40d),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            codeLabel.SetBinding(Label.TextProperty, new Binding("EventCode", converter: FindConverter("EventCodeConverter")));
            codeLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            Grid.SetColumn(codeLabel, 3);
            grid.Children.Add(codeLabel);

            root.Children.Add(grid);

            var separator = new BoxView
            {
                HeightRequest = 2d
            };
            Grid.SetColumnSpan(separator, 4);
            Grid.SetRow(separator, 1);
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "GraySepratorLine");
            // The separator sits in the outer StackLayout below the grid, so it stretches across
            // the full row width.
            root.Children.Add(separator);

            return root;
        }

        /// <summary>
        /// Looks in this view's own Resources first, then in the application's, so a local entry
        /// with the same key wins. A value under the key that is not an IValueConverter yields null
        /// through the as cast, and the search stops there without falling back to the application.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            // The null-conditional check covers a missing Application.Current, which also leads to
            // null.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
