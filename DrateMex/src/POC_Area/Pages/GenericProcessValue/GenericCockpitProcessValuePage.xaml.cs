/*
 * Builds the process-value view in code: a title, column headers, a list bound to
 * ProcessValueList, and a last-event panel that swaps with a no-events label through
 * ActiveEventsPresent.
 */
using DrateMex.Converters;
using DrateMex.Resources.Localization.cmnLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    /// <summary>
    /// Generic ContentView Template for Process Value Page
    /// </summary>
    public partial class GenericCockpitProcessValuePage : ContentView
    {
        /// <summary>
        /// MainPage must be set to this before the tap binding is created, because that binding
        /// uses it as its source; the item template loader gets the ancestor chain and this view as
        /// root.
        /// </summary>
        private void InitializeComponent()
        {
            var eventStateToIconConverter = new EventStateToIconConverter();
            var invertedBoolConverter = new InvertedBooleanConverter();
            var eventStateConverter = new EventStateConverter();
            var eventCodeConverter = new EventCodeConverter();

            var resources = new ResourceDictionary();
            resources.Add("EventStateToIconConverter", eventStateToIconConverter);
            resources.Add("InvertedBoolConverter", invertedBoolConverter);
            resources.Add("EventStateConverter", eventStateConverter);
            resources.Add("EventCodeConverter", eventCodeConverter);
            Resources = resources;

            MainPage = this;

            var mainStack = new StackLayout();
            mainStack.SetDynamicResource(VisualElement.StyleProperty, "MainStackWithActionBarSubtitle");

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            scrollView.SetDynamicResource(VisualElement.BackgroundColorProperty, "DialogBackgroundColor");

            var mainGrid = new Grid();
            mainGrid.SetDynamicResource(VisualElement.StyleProperty, "MainGridWithActionBarSubtitle");
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Title
            var titleLabel = new Label
            {
                Text = pvrResource.DlgProcessValues,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(16, 12, 22, 10)
            };
            titleLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetRow(titleLabel, 0);
            mainGrid.Children.Add(titleLabel);

            // Process value header
            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetRow(headerStack, 1);

            var headerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var descriptionHeader = new Label
            {
                Text = pvrResource.DlgDescriptionLabel,
                Margin = new Thickness(16, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start
            };
            descriptionHeader.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            FlexLayout.SetGrow(descriptionHeader, 1f);
            headerGrid.Children.Add(descriptionHeader);

            var valueHeader = new Label
            {
                Text = pvrResource.DlgValueLabel,
                HorizontalTextAlignment = TextAlignment.End
            };
            valueHeader.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(valueHeader, 1);
            FlexLayout.SetGrow(valueHeader, 1f);
            headerGrid.Children.Add(valueHeader);

            var unitHeader = new Label
            {
                Text = pvrResource.DlgUnitLabel,
                Margin = new Thickness(10, 0, 16, 0),
                HorizontalTextAlignment = TextAlignment.Start
            };
            unitHeader.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(unitHeader, 2);
            FlexLayout.SetGrow(unitHeader, 1f);
            headerGrid.Children.Add(unitHeader);

            headerStack.Children.Add(headerGrid);

            var headerSeparator = new BoxView();
            headerSeparator.SetDynamicResource(VisualElement.StyleProperty, "zennetraSeparator");
            headerStack.Children.Add(headerSeparator);

            mainGrid.Children.Add(headerStack);

            // Process value list
            pvListView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            pvListView.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ProcessValueList"));
            Grid.SetRow(pvListView, 2);

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new ProcessValueItemTemplateLoader();
            itemTemplateLoader.parentValues = new object[] { itemTemplate, pvListView, mainGrid, scrollView, mainStack, this };
            itemTemplateLoader.root = this;
            ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(pvListView, itemTemplate);
            mainGrid.Children.Add(pvListView);

            // Last event
            var eventStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(eventStack, 3);

            var lastEventLabel = new Label
            {
                Text = pvrResource.DlgLastEvent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(16, 12, 22, 10)
            };
            lastEventLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetRow(lastEventLabel, 0);
            eventStack.Children.Add(lastEventLabel);

            var eventHeaderGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            eventHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            eventHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            eventHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            eventHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var eventHeader = new Label
            {
                Text = pvrResource.TxtEvent,
                Margin = new Thickness(16, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start
            };
            eventHeader.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            FlexLayout.SetGrow(eventHeader, 1f);
            eventHeaderGrid.Children.Add(eventHeader);

            var typeHeader = new Label
            {
                Text = pvrResource.TxtType,
                HorizontalTextAlignment = TextAlignment.Center
            };
            typeHeader.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(typeHeader, 1);
            FlexLayout.SetGrow(typeHeader, 1f);
            eventHeaderGrid.Children.Add(typeHeader);

            var eventDescriptionHeader = new Label
            {
                Text = pvrResource.TxtDescription,
                HorizontalTextAlignment = TextAlignment.Start
            };
            eventDescriptionHeader.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(eventDescriptionHeader, 2);
            FlexLayout.SetGrow(eventDescriptionHeader, 1f);
            eventHeaderGrid.Children.Add(eventDescriptionHeader);

            var codeHeader = new Label
            {
                Text = pvrResource.TxtCode,
                Margin = new Thickness(0, 0, 16, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            codeHeader.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(codeHeader, 3);
            FlexLayout.SetGrow(codeHeader, 1f);
            eventHeaderGrid.Children.Add(codeHeader);

            eventStack.Children.Add(eventHeaderGrid);

            var eventSeparator = new BoxView();
            eventSeparator.SetDynamicResource(VisualElement.StyleProperty, "zennetraSeparator");
            eventStack.Children.Add(eventSeparator);

            var activeEventStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            activeEventStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActiveEventsPresent"));

            var eventGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            eventGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            eventGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            eventGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            eventGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var eventTapGesture = new TapGestureRecognizer();
            eventTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnEventItemClickedCommnad", source: MainPage));
            eventGrid.GestureRecognizers.Add(eventTapGesture);
            eventGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var eventStateIcon = new Image
            {
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = new Thickness(16, 0, 10, 20),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            eventStateIcon.SetBinding(Image.SourceProperty, new Binding("LastEvent.EventState", converter: eventStateToIconConverter));
            eventGrid.Children.Add(eventStateIcon);

            var eventStateLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 20),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            eventStateLabel.SetBinding(Label.TextProperty, new Binding("LastEvent.EventState", converter: eventStateConverter));
            eventStateLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(eventStateLabel, 1);
            eventGrid.Children.Add(eventStateLabel);

            var eventTextStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(eventTextStack, 2);

            var eventNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start
            };
            eventNameLabel.SetBinding(Label.TextProperty, new Binding("LastEvent.EventName"));
            eventNameLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            eventTextStack.Children.Add(eventNameLabel);

            var eventDescriptionLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 20),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            eventDescriptionLabel.SetBinding(Label.TextProperty, new Binding("LastEvent.EventDescription"));
            eventDescriptionLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(eventDescriptionLabel, 2);
            eventTextStack.Children.Add(eventDescriptionLabel);

            eventGrid.Children.Add(eventTextStack);

            var eventCodeLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 16),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            eventCodeLabel.SetBinding(Label.TextProperty, new Binding("LastEvent.EventCode", converter: eventCodeConverter));
            eventCodeLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            Grid.SetColumn(eventCodeLabel, 3);
            eventGrid.Children.Add(eventCodeLabel);

            activeEventStack.Children.Add(eventGrid);

            var eventBottomLine = new BoxView
            {
                HeightRequest = 2
            };
            Grid.SetColumnSpan(eventBottomLine, 4);
            Grid.SetRow(eventBottomLine, 1);
            eventBottomLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "GraySepratorLine");
            activeEventStack.Children.Add(eventBottomLine);

            eventStack.Children.Add(activeEventStack);

            var noActiveEventsLabel = new Label
            {
                Text = pvrResource.TxtNoActiveEvents,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(16, 12, 22, 10)
            };
            noActiveEventsLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            noActiveEventsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActiveEventsPresent", converter: invertedBoolConverter));
            eventStack.Children.Add(noActiveEventsLabel);

            mainGrid.Children.Add(eventStack);

            scrollView.Content = mainGrid;
            mainStack.Children.Add(scrollView);
            Content = mainStack;
        }
    }
}
