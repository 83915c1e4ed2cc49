/*
 * Builds, in code, one event row view for GenericCockpitEventsPage: a vertical stack that holds a
 * four-column grid with a thin separator below it. The icon, state, name, description and code
 * elements get their content from bindings on EventState, EventName, EventDescription and
 * EventCode. Those bindings resolve against whatever BindingContext the returned view receives.
 * The bindings' value converters are fetched by key through FindConverter, which checks this
 * view's resources before the application's. Text and separator colors are dynamic resources, so
 * they follow later changes to those resource entries.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Resources.Localization.cmnLocalization;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    public partial class GenericCockpitEventsPage : ContentView
    {
        // Builds one event row: state icon, state text, name and description, code, and a separator line.
        private View LoadEventRowTemplate()
        {
            // Spacing 0 keeps the separator directly under the grid with no gap.
            var rowLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Star widths 1, 1, 3 and 1 split the width into six shares, so the icon, state and
            // code columns each get a sixth and the text column gets half. On a 600-unit row that
            // is 100, 100, 300 and 100.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // A single Auto row sizes the grid to its tallest child.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var stateIcon = new Image
            {
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = new Thickness(16, 0, 10, 50),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // No column is set, so the icon lands in column 0 by default. The converter is looked
            // up once, when the row is built, and the binding gets a null converter if the key is
            // missing.
            stateIcon.SetBinding(Image.SourceProperty, new Binding("EventState", converter: FindConverter("EventStateToIconConverter")));
            grid.Children.Add(stateIcon);

            var stateLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 50),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // This label binds the same EventState as the icon, but through a different converter
            // that turns it into display text rather than an image source.
            stateLabel.SetBinding(Label.TextProperty, new Binding("EventState", converter: FindConverter("EventStateConverter")));
            stateLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(stateLabel, 1);
            grid.Children.Add(stateLabel);

            // Stacks the name above the description so both share column 2, the widest column.
            var textLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(textLayout, 2);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start
            };
            nameLabel.SetBinding(Label.TextProperty, "EventName");
            nameLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            textLayout.Children.Add(nameLabel);

            var descriptionLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 50),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            descriptionLabel.SetBinding(Label.TextProperty, "EventDescription");
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(descriptionLabel, 2);
            textLayout.Children.Add(descriptionLabel);

            // The stack is added after its children are filled in, and its own column setting
            // places it in column 2.
            grid.Children.Add(textLayout);

            var codeLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 50),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            codeLabel.SetBinding(Label.TextProperty, new Binding("EventCode", converter: FindConverter("EventCodeConverter")));
            codeLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            Grid.SetColumn(codeLabel, 3);
            grid.Children.Add(codeLabel);

            rowLayout.Children.Add(grid);

            // HeightRequest 2 gives a two-unit line under the grid; as a child of the vertical
            // stack it stretches across the row's width.
            var separator = new BoxView
            {
                HeightRequest = 2
            };
            Grid.SetColumnSpan(separator, 4);
            Grid.SetRow(separator, 1);
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "GraySepratorLine");
            rowLayout.Children.Add(separator);

            return rowLayout;
        }

        /// <summary>
        /// Returns the converter stored under key and searches this view's Resources first, so a
        /// local entry overrides an application-wide one with the same key. If the entry exists but
        /// is not an IValueConverter, the as cast yields null, and that null is returned without
        /// checking the application dictionary.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            // The null-conditional handles the case where no current Application exists.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;

            // The key is in neither dictionary, so the caller's Binding is built without a
            // converter.
            return null;
        }
    }
}
