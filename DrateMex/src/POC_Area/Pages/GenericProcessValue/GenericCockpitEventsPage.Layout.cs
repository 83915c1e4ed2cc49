/*
 * Builds a two-row view in code, with active events above the event log.
 */
#pragma warning disable 1591

using DrateMex.Converters;
using DrateMex.Resources.Localization.cmnLocalization;
using Xamarin.Forms;

namespace DrateMex.POC_Area.Pages.GenericProcessValue {

    public partial class GenericCockpitEventsPage : ContentView {

        /// <summary>
        /// Each empty-state label shows when HasEvents or HasPastEvents is false.
        /// </summary>
        private void InitializeComponent() {
            var invertedBoolConverter = new InvertedBooleanConverter();
            Resources = new ResourceDictionary {
                { "EventStateToIconConverter", new EventStateToIconConverter() },
                { "EventStateConverter", new EventStateConverter() },
                { "EventCodeConverter", new EventCodeConverter() },
                { "InvertedBoolConverter", invertedBoolConverter }
            };

            Label CreateTitleLabel(string text, Thickness margin) {
                var label = new Label {
                    Text = text,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Margin = margin
                };
                label.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                return label;
            }

            Label CreateHeaderLabel(string text, int column, TextAlignment alignment, Thickness margin) {
                var label = new Label {
                    Text = text,
                    Margin = margin,
                    HorizontalTextAlignment = alignment
                };
                label.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                Grid.SetColumn(label, column);
                FlexLayout.SetGrow(label, 1f);
                return label;
            }

            Grid CreateHeaderGrid() {
                var headerGrid = new Grid {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };
                Grid.SetRow(headerGrid, 1);
                headerGrid.Children.Add(CreateHeaderLabel(pvrResource.TxtEvent, 0, TextAlignment.Start, new Thickness(16, 0, 0, 0)));
                headerGrid.Children.Add(CreateHeaderLabel(pvrResource.TxtType, 1, TextAlignment.Center, new Thickness(0)));
                headerGrid.Children.Add(CreateHeaderLabel(pvrResource.TxtDescription, 2, TextAlignment.Start, new Thickness(0)));
                headerGrid.Children.Add(CreateHeaderLabel(pvrResource.TxtCode, 3, TextAlignment.Center, new Thickness(0, 0, 16, 0)));
                return headerGrid;
            }

            BoxView CreateSeparator() {
                var separator = new BoxView {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 2),
                    HeightRequest = 1d
                };
                Grid.SetRow(separator, 2);
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "GraySepratorLine");
                return separator;
            }

            Grid CreateSectionGrid() {
                return new Grid {
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };
            }

            Label CreateEmptyLabel(string text, string visibilityPath) {
                var label = CreateTitleLabel(text, new Thickness(16, 12, 22, 10));
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath, converter: invertedBoolConverter));
                label.FontAttributes = FontAttributes.Bold;
                label.VerticalOptions = LayoutOptions.Center;
                label.HorizontalOptions = LayoutOptions.Center;
                return label;
            }

            var rootGrid = new Grid {
                AutomationId = "Grid_ParentCockpitProcessEventView",
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            rootGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "DialogBackgroundColor");

            var activeEventsGrid = CreateSectionGrid();
            activeEventsGrid.Children.Add(CreateTitleLabel(pvrResource.TxtActiveEvents, new Thickness(16, 12, 22, 10)));
            activeEventsGrid.Children.Add(CreateHeaderGrid());
            activeEventsGrid.Children.Add(CreateSeparator());

            var activeEventsScrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(activeEventsScrollView, 3);

            var activeEventsLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            activeEventsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ActiveEvents"));

            var activeEventTemplateLoader = new ActiveEventTemplateLoader { root = this };
            var activeEventTemplate = new DataTemplate(activeEventTemplateLoader.LoadDataTemplate);
            activeEventTemplateLoader.parentValues = new object[] {
                activeEventTemplate, activeEventsLayout, activeEventsScrollView, activeEventsGrid, rootGrid, this
            };
            BindableLayout.SetItemTemplate(activeEventsLayout, activeEventTemplate);

            activeEventsScrollView.Content = activeEventsLayout;
            activeEventsGrid.Children.Add(activeEventsScrollView);
            rootGrid.Children.Add(activeEventsGrid);

            rootGrid.Children.Add(CreateEmptyLabel(pvrResource.TxtNoActiveEvents, "HasEvents"));

            var eventLogGrid = CreateSectionGrid();
            Grid.SetRow(eventLogGrid, 1);
            eventLogGrid.Children.Add(CreateTitleLabel(pvrResource.DlgEventLog, new Thickness(16, 10, 22, 10)));
            eventLogGrid.Children.Add(CreateHeaderGrid());
            eventLogGrid.Children.Add(CreateSeparator());

            var eventLogView = new CollectionView {
                SelectionMode = SelectionMode.None,
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            eventLogView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("EventLogs"));
            Grid.SetRow(eventLogView, 3);

            var eventLogTemplateLoader = new EventLogTemplateLoader { root = this };
            var eventLogTemplate = new DataTemplate(eventLogTemplateLoader.LoadDataTemplate);
            eventLogTemplateLoader.parentValues = new object[] {
                eventLogTemplate, eventLogView, eventLogGrid, rootGrid, this
            };
            eventLogView.ItemTemplate = eventLogTemplate;

            eventLogGrid.Children.Add(eventLogView);
            rootGrid.Children.Add(eventLogGrid);

            var noPastEventsLabel = CreateEmptyLabel(pvrResource.TxtNoPastEvents, "HasPastEvents");
            Grid.SetRow(noPastEventsLabel, 1);
            rootGrid.Children.Add(noPastEventsLabel);

            Content = rootGrid;
        }
    }
}
