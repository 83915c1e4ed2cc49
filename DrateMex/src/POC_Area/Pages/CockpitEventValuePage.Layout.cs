/*
 * Builds a two-row view in code: active events on top and the event log below, each with a title,
 * column header, separator and bound scrolling list.
 */
#pragma warning disable 1591

namespace DrateMex.POC_Area.Pages {
    public partial class CockpitEventValuePage : global::Xamarin.Forms.ContentView {

        /// <summary>
        /// Each "no events" label sits in the same grid row as its list and shows only when
        /// HasEvents or HasPastEvents is false, through the inverted-bool converter.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            var resources = new global::Xamarin.Forms.ResourceDictionary();
            resources.Add("EventStateToIconConverter", new global::DrateMex.Converters.EventStateToIconConverter());
            resources.Add("EventStateConverter", new global::DrateMex.Converters.EventStateConverter());
            resources.Add("EventCodeConverter", new global::DrateMex.Converters.EventCodeConverter());
            resources.Add("InvertedBoolConverter", new global::DrateMex.Converters.InvertedBooleanConverter());
            this.Resources = resources;
            this.SetDynamicResource(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "DialogBackgroundColor");
            var invertedBoolConverter = (global::Xamarin.Forms.IValueConverter)resources["InvertedBoolConverter"];
            {
                global::Xamarin.Forms.Grid parentGrid = new global::Xamarin.Forms.Grid();
                parentGrid.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "Grid_ParentCockpitProcessEventView");
                parentGrid.SetDynamicResource(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "DialogBackgroundColor");
                {
                    global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                    rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                    parentGrid.RowDefinitions.Add(rowDefinition);
                }
                {
                    global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                    rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                    parentGrid.RowDefinitions.Add(rowDefinition);
                }
                {
                    global::Xamarin.Forms.Grid activeEventsGrid = new global::Xamarin.Forms.Grid();
                    {
                        global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                        rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                        activeEventsGrid.RowDefinitions.Add(rowDefinition);
                    }
                    {
                        global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                        rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                        activeEventsGrid.RowDefinitions.Add(rowDefinition);
                    }
                    {
                        global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                        rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                        activeEventsGrid.RowDefinitions.Add(rowDefinition);
                    }
                    {
                        global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                        rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                        activeEventsGrid.RowDefinitions.Add(rowDefinition);
                    }
                    {
                        global::Xamarin.Forms.Label titleLabel = new global::Xamarin.Forms.Label();
                        titleLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtActiveEvents);
                        titleLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                        titleLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Medium"));
                        titleLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(16d, 12d, 22d, 10d));
                        activeEventsGrid.Children.Add(titleLabel);
                    }
                    {
                        global::Xamarin.Forms.Grid headerGrid = new global::Xamarin.Forms.Grid();
                        headerGrid.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                        headerGrid.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                        headerGrid.SetValue(global::Xamarin.Forms.Grid.RowProperty, (int)1);
                        {
                            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("1*"));
                            headerGrid.ColumnDefinitions.Add(columnDefinition);
                        }
                        {
                            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("1*"));
                            headerGrid.ColumnDefinitions.Add(columnDefinition);
                        }
                        {
                            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("3*"));
                            headerGrid.ColumnDefinitions.Add(columnDefinition);
                        }
                        {
                            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("1*"));
                            headerGrid.ColumnDefinitions.Add(columnDefinition);
                        }
                        {
                            global::Xamarin.Forms.Label eventLabel = new global::Xamarin.Forms.Label();
                            eventLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtEvent);
                            eventLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                            eventLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(16d, 0d, 0d, 0d));
                            eventLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
                            eventLabel.SetValue(global::Xamarin.Forms.FlexLayout.GrowProperty, 1f);
                            headerGrid.Children.Add(eventLabel);
                        }
                        {
                            global::Xamarin.Forms.Label typeLabel = new global::Xamarin.Forms.Label();
                            typeLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtType);
                            typeLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                            typeLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, (int)1);
                            typeLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                            typeLabel.SetValue(global::Xamarin.Forms.FlexLayout.GrowProperty, 1f);
                            headerGrid.Children.Add(typeLabel);
                        }
                        {
                            global::Xamarin.Forms.Label descriptionLabel = new global::Xamarin.Forms.Label();
                            descriptionLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtDescription);
                            descriptionLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                            descriptionLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, (int)2);
                            descriptionLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
                            descriptionLabel.SetValue(global::Xamarin.Forms.FlexLayout.GrowProperty, 1f);
                            headerGrid.Children.Add(descriptionLabel);
                        }
                        {
                            global::Xamarin.Forms.Label codeLabel = new global::Xamarin.Forms.Label();
                            codeLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCode);
                            codeLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                            codeLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, (int)3);
                            codeLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 0d, 16d, 0d));
                            codeLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                            codeLabel.SetValue(global::Xamarin.Forms.FlexLayout.GrowProperty, 1f);
                            headerGrid.Children.Add(codeLabel);
                        }
                        activeEventsGrid.Children.Add(headerGrid);
                    }
                    {
                        global::Xamarin.Forms.BoxView separator = new global::Xamarin.Forms.BoxView();
                        separator.SetValue(global::Xamarin.Forms.Grid.RowProperty, (int)2);
                        separator.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                        separator.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                        separator.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 0d, 0d, 2d));
                        separator.SetDynamicResource(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "GraySepratorLine");
                        separator.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 1d);
                        activeEventsGrid.Children.Add(separator);
                    }
                    {
                        global::Xamarin.Forms.ScrollView scrollView = new global::Xamarin.Forms.ScrollView();
                        scrollView.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                        scrollView.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
                        scrollView.SetValue(global::Xamarin.Forms.Grid.RowProperty, (int)3);
                        {
                            global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
                            stackLayout.SetBinding(global::Xamarin.Forms.BindableLayout.ItemsSourceProperty, new global::Xamarin.Forms.Binding("ActiveEvents"));
                            stackLayout.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                            stackLayout.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
                            global::Xamarin.Forms.DataTemplate dataTemplate = new global::Xamarin.Forms.DataTemplate(LoadActiveEventTemplate);
                            stackLayout.SetValue(global::Xamarin.Forms.BindableLayout.ItemTemplateProperty, dataTemplate);
                            scrollView.Content = stackLayout;
                        }
                        activeEventsGrid.Children.Add(scrollView);
                    }
                    parentGrid.Children.Add(activeEventsGrid);
                }
                {
                    global::Xamarin.Forms.Label noActiveEventsLabel = new global::Xamarin.Forms.Label();
                    noActiveEventsLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtNoActiveEvents);
                    noActiveEventsLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                    noActiveEventsLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Medium"));
                    noActiveEventsLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("HasEvents", converter: invertedBoolConverter));
                    noActiveEventsLabel.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                    noActiveEventsLabel.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                    noActiveEventsLabel.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                    noActiveEventsLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(16d, 12d, 22d, 10d));
                    parentGrid.Children.Add(noActiveEventsLabel);
                }
                {
                    global::Xamarin.Forms.Grid eventLogGrid = new global::Xamarin.Forms.Grid();
                    eventLogGrid.SetValue(global::Xamarin.Forms.Grid.RowProperty, (int)1);
                    {
                        global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                        rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                        eventLogGrid.RowDefinitions.Add(rowDefinition);
                    }
                    {
                        global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                        rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                        eventLogGrid.RowDefinitions.Add(rowDefinition);
                    }
                    {
                        global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                        rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                        eventLogGrid.RowDefinitions.Add(rowDefinition);
                    }
                    {
                        global::Xamarin.Forms.RowDefinition rowDefinition = new global::Xamarin.Forms.RowDefinition();
                        rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                        eventLogGrid.RowDefinitions.Add(rowDefinition);
                    }
                    {
                        global::Xamarin.Forms.Label titleLabel = new global::Xamarin.Forms.Label();
                        titleLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgEventLog);
                        titleLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                        titleLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Medium"));
                        titleLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(16d, 10d, 22d, 10d));
                        eventLogGrid.Children.Add(titleLabel);
                    }
                    {
                        global::Xamarin.Forms.Grid headerGrid = new global::Xamarin.Forms.Grid();
                        headerGrid.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                        headerGrid.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                        headerGrid.SetValue(global::Xamarin.Forms.Grid.RowProperty, (int)1);
                        {
                            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("1*"));
                            headerGrid.ColumnDefinitions.Add(columnDefinition);
                        }
                        {
                            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("1*"));
                            headerGrid.ColumnDefinitions.Add(columnDefinition);
                        }
                        {
                            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("3*"));
                            headerGrid.ColumnDefinitions.Add(columnDefinition);
                        }
                        {
                            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("1*"));
                            headerGrid.ColumnDefinitions.Add(columnDefinition);
                        }
                        {
                            global::Xamarin.Forms.Label eventLabel = new global::Xamarin.Forms.Label();
                            eventLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtEvent);
                            eventLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                            eventLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(16d, 0d, 0d, 0d));
                            eventLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
                            eventLabel.SetValue(global::Xamarin.Forms.FlexLayout.GrowProperty, 1f);
                            headerGrid.Children.Add(eventLabel);
                        }
                        {
                            global::Xamarin.Forms.Label typeLabel = new global::Xamarin.Forms.Label();
                            typeLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtType);
                            typeLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                            typeLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, (int)1);
                            typeLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                            typeLabel.SetValue(global::Xamarin.Forms.FlexLayout.GrowProperty, 1f);
                            headerGrid.Children.Add(typeLabel);
                        }
                        {
                            global::Xamarin.Forms.Label descriptionLabel = new global::Xamarin.Forms.Label();
                            descriptionLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtDescription);
                            descriptionLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                            descriptionLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, (int)2);
                            descriptionLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
                            descriptionLabel.SetValue(global::Xamarin.Forms.FlexLayout.GrowProperty, 1f);
                            headerGrid.Children.Add(descriptionLabel);
                        }
                        {
                            global::Xamarin.Forms.Label codeLabel = new global::Xamarin.Forms.Label();
                            codeLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCode);
                            codeLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                            codeLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, (int)3);
                            codeLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 0d, 16d, 0d));
                            codeLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                            codeLabel.SetValue(global::Xamarin.Forms.FlexLayout.GrowProperty, 1f);
                            headerGrid.Children.Add(codeLabel);
                        }
                        eventLogGrid.Children.Add(headerGrid);
                    }
                    {
                        global::Xamarin.Forms.BoxView separator = new global::Xamarin.Forms.BoxView();
                        separator.SetValue(global::Xamarin.Forms.Grid.RowProperty, (int)2);
                        separator.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                        separator.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                        separator.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 0d, 0d, 2d));
                        separator.SetDynamicResource(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "GraySepratorLine");
                        separator.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 1d);
                        eventLogGrid.Children.Add(separator);
                    }
                    {
                        global::Xamarin.Forms.ScrollView scrollView = new global::Xamarin.Forms.ScrollView();
                        scrollView.SetValue(global::Xamarin.Forms.Grid.RowProperty, (int)3);
                        scrollView.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                        scrollView.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
                        {
                            global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
                            stackLayout.SetBinding(global::Xamarin.Forms.BindableLayout.ItemsSourceProperty, new global::Xamarin.Forms.Binding("EventLogs"));
                            stackLayout.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                            stackLayout.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
                            global::Xamarin.Forms.DataTemplate dataTemplate = new global::Xamarin.Forms.DataTemplate(LoadEventLogTemplate);
                            stackLayout.SetValue(global::Xamarin.Forms.BindableLayout.ItemTemplateProperty, dataTemplate);
                            scrollView.Content = stackLayout;
                        }
                        eventLogGrid.Children.Add(scrollView);
                    }
                    parentGrid.Children.Add(eventLogGrid);
                }
                {
                    global::Xamarin.Forms.Label noPastEventsLabel = new global::Xamarin.Forms.Label();
                    noPastEventsLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, global::DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtNoPastEvents);
                    noPastEventsLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColorWhiteOpa70");
                    noPastEventsLabel.SetValue(global::Xamarin.Forms.Grid.RowProperty, (int)1);
                    noPastEventsLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Medium"));
                    noPastEventsLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("HasPastEvents", converter: invertedBoolConverter));
                    noPastEventsLabel.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                    noPastEventsLabel.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                    noPastEventsLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(16d, 12d, 22d, 10d));
                    parentGrid.Children.Add(noPastEventsLabel);
                }
                this.Content = parentGrid;
            }
        }
    }
}

#pragma warning restore 1591
