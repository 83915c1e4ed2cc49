/*
 * Builds in code the view for one row of the cockpit events list. The row is a four-column grid
 * holding a state icon, state text, the event name over its description, and an event code, with a
 * thin separator below it. Each element binds to a property of the row's binding context
 * (EventState, EventName, EventDescription, EventCode). Converters are found through
 * FindStaticResource, which looks in parentValues and then in the application resources. Colors
 * are set as dynamic resources, so they follow later changes to those resource entries.
 */
using DrateMex.Resources.Localization.cmnLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DrateMex.Pages
{
    public partial class CockpitEventsPage : ContentView
    {
        private sealed partial class EventItemTemplate
        {
            /// <summary>
            /// Creates a new, separate element tree on every call, so rows never share views; the
            /// outer StackLayout is returned as the template's content.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var itemLayout = new StackLayout
                {
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // Zero row and column spacing makes the columns touch, so the gaps between cells
                // come only from each child's Margin.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Fill,
                    RowSpacing = 0d,
                    ColumnSpacing = 0d
                };
                // Star widths of 1:1:3:1 split the row width into sixths; for example, a 600-unit
                // row gives 100, 100, 300 and 100, so the name and description column gets half
                // the width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // A single auto-height row, so the grid grows to fit its tallest child, which is
                // usually the multi-line description.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Not given a column, so it sits in column 0; it is centered on phones and pushed
                // to the start of the cell on tablets.
                var stateIcon = new Image
                {
                    HeightRequest = 24d,
                    WidthRequest = 24d,
                    Margin = new Thickness(16d, 0d, 10d, 40d),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = new OnIdiom<LayoutOptions>
                    {
                        Phone = LayoutOptions.CenterAndExpand,
                        Tablet = LayoutOptions.StartAndExpand
                    }
                };
                // If the converter key is not found, FindStaticResource returns null; the cast
                // still succeeds and the binding is created without a converter.
                stateIcon.SetBinding(Image.SourceProperty,
                    new Binding("EventState", converter: (IValueConverter)FindStaticResource("EventStateToIconConverter")));
                grid.Children.Add(stateIcon);

                var stateLabel = new Label
                {
                    Margin = new Thickness(0d, 0d, 10d, 40d),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                stateLabel.SetBinding(Label.TextProperty,
                    new Binding("EventState", converter: (IValueConverter)FindStaticResource("EventStateConverter")));
                // A dynamic resource re-reads the color whenever the named resource entry is
                // replaced, unlike a value copied once.
                stateLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                Grid.SetColumn(stateLabel, 1);
                grid.Children.Add(stateLabel);

                // Stacks the name above the description inside the wide third column (index 2).
                var textLayout = new StackLayout
                {
                    Spacing = 0d,
                    Margin = new Thickness(0d, 0d, 10d, 0d),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(textLayout, 2);

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("EventName"));
                nameLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
                textLayout.Children.Add(nameLabel);

                // MaxLines limits long descriptions to seven lines, which keeps row height
                // bounded.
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
                textLayout.Children.Add(descriptionLabel);

                grid.Children.Add(textLayout);

                // The code text goes in the last column (index 3); it is left-aligned on phones
                // and centered on tablets.
                var codeLabel = new Label
                {
                    Margin = new Thickness(0d, 0d, 10d, 40d),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = new OnIdiom<TextAlignment>
                    {
                        Phone = TextAlignment.Start,
                        Tablet = TextAlignment.Center
                    }
                };
                codeLabel.SetBinding(Label.TextProperty,
                    new Binding("EventCode", converter: (IValueConverter)FindStaticResource("EventCodeConverter")));
                codeLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
                Grid.SetColumn(codeLabel, 3);
                grid.Children.Add(codeLabel);

                itemLayout.Children.Add(grid);

                // Added to the outer StackLayout rather than the grid, so it spans the full row
                // width beneath the grid, 2 units tall.
                var separator = new BoxView
                {
                    HeightRequest = 2d
                };
                Grid.SetColumnSpan(separator, 4);
                Grid.SetRow(separator, 1);
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "GraySepratorLine");
                itemLayout.Children.Add(separator);

                return itemLayout;
            }

            /// <summary>
            /// Returns the first match for key, checking each entry of parentValues in enumeration
            /// order. An entry that is a VisualElement is checked through its Resources, and an
            /// entry that is a ResourceDictionary is checked directly.
            /// </summary>
            private object FindStaticResource(string key)
            {
                object value;
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement provider && provider.Resources != null && provider.Resources.TryGetValue(key, out value))
                            return value;
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                            return value;
                    }
                }

                // Used only when no parent entry has the key; this also covers the case where
                // parentValues is null.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;

                // Reached when the key exists nowhere, or when there is no current Application.
                return null;
            }
        }
    }
}
