/*
 * Builds the visual tree for event rows in code rather than markup. ActiveEventTemplateLoader
 * assembles a four-column grid (state icon, state text, a name/description stack and a code) above
 * a thin separator, and binds each cell to a property of the row's data item. Converters are
 * resolved at build time through FindStaticResource, first from the parentValues elements and then
 * from the application. Text and separator colors use dynamic resources, so they follow later
 * resource changes. EventLogTemplateLoader hands row building to the page's LoadEventRowTemplate.
 */
using Xamarin.Forms;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    public partial class GenericCockpitEventsPage : ContentView
    {
        private sealed partial class ActiveEventTemplateLoader
        {
            internal GenericCockpitEventsPage root;
            internal object[] parentValues;

            /// <summary>
            /// Each call creates a fresh view tree, so every list row gets its own controls. The
            /// returned object is the outer StackLayout held in the local root, not the page field
            /// of the same name.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    Spacing = 0.0,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Star widths 1:1:3:1 split the available width in sixths, for example 600 units
                // gives 100, 100, 300 and 100 before margins.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // A single auto-height row holds all four cells, so the row grows to its tallest
                // cell.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The 50-unit bottom margin, repeated on most cells, reserves space under the
                // visible content inside the row.
                var eventStateIcon = new Image
                {
                    HeightRequest = 24.0,
                    WidthRequest = 24.0,
                    Margin = new Thickness(16.0, 0.0, 10.0, 50.0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // If the converter key is not found, FindStaticResource returns null and the
                // binding gets no converter.
                eventStateIcon.SetBinding(Image.SourceProperty, new Binding("EventState", converter: (IValueConverter)FindStaticResource("EventStateToIconConverter")));
                grid.Children.Add(eventStateIcon);

                var eventStateLabel = new Label
                {
                    Margin = new Thickness(0.0, 0.0, 10.0, 50.0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                eventStateLabel.SetBinding(Label.TextProperty, new Binding("EventState", converter: (IValueConverter)FindStaticResource("EventStateConverter")));
                eventStateLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                Grid.SetColumn(eventStateLabel, 1);
                grid.Children.Add(eventStateLabel);

                // Name and description stack vertically inside the wide third column.
                var eventTextLayout = new StackLayout
                {
                    Spacing = 0.0,
                    Margin = new Thickness(0.0, 0.0, 10.0, 0.0),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(eventTextLayout, 2);

                var eventNameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                eventNameLabel.SetBinding(Label.TextProperty, new Binding("EventName"));
                eventNameLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
                eventTextLayout.Children.Add(eventNameLabel);

                var eventDescriptionLabel = new Label
                {
                    Margin = new Thickness(0.0, 0.0, 0.0, 50.0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                eventDescriptionLabel.SetBinding(Label.TextProperty, new Binding("EventDescription"));
                eventDescriptionLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                Grid.SetColumn(eventDescriptionLabel, 2);
                eventTextLayout.Children.Add(eventDescriptionLabel);

                // The stack is added only after both labels are in it and takes one grid cell as a
                // single child.
                grid.Children.Add(eventTextLayout);

                var eventCodeLabel = new Label
                {
                    Margin = new Thickness(0.0, 0.0, 10.0, 50.0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                eventCodeLabel.SetBinding(Label.TextProperty, new Binding("EventCode", converter: (IValueConverter)FindStaticResource("EventCodeConverter")));
                eventCodeLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
                Grid.SetColumn(eventCodeLabel, 3);
                grid.Children.Add(eventCodeLabel);

                // The grid goes in first so the separator is drawn below it.
                root.Children.Add(grid);

                var separator = new BoxView
                {
                    HeightRequest = 2.0
                };
                Grid.SetColumnSpan(separator, 4);
                Grid.SetRow(separator, 1);
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "GraySepratorLine");
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// Searches parentValues in array order and returns the first VisualElement resource
            /// that matches key. Non-visual entries and elements with no Resources are skipped. If
            /// nothing matches, it falls back to the application dictionary. It returns null when
            /// the key is missing everywhere or there is no current application.
            /// </summary>
            private object FindStaticResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                object applicationValue = null;
                // The null-conditional operators skip the lookup when either the application or
                // its resources are absent, so applicationValue stays null.
                Application.Current?.Resources?.TryGetValue(key, out applicationValue);
                return applicationValue;
            }
        }

        // Row template of the event log list: the same event row the page builds.
        private sealed class EventLogTemplateLoader
        {
            internal GenericCockpitEventsPage root;
            internal object[] parentValues;

            /// <summary>
            /// Every row comes from the page's own builder, so changes there affect both lists.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadEventRowTemplate();
        }
    }
}
