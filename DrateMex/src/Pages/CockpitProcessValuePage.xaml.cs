/*
 * Builds a view in code that shows a list of process values and a panel for the last event, with
 * every value bound by name to the page model. The layout is assembled in InitializeComponent,
 * which also points MainPage at the view itself. Once a binding context arrives, each change to
 * its ProcessValueList scrolls the list to the entry whose ID is "4080".
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Models;
using DrateMex.Controls;
using DrateMex.Converters;
using DrateMex.Extensions;
using System.Collections.Specialized;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitProcessValuePage : ContentView
    {
        /// <summary>
        /// Refers to this view once InitializeComponent has run, and is null until then.
        /// </summary>
        private CockpitProcessValuePage MainPage;
        private ListView pvListView;

        public CockpitProcessValuePage()
        {
            
            // Must run first: it sets MainPage and pvListView, which the handler below and
            // ScrollToCorrectItem use.
            InitializeComponent();

            // The collection can only be hooked once a page model is present, so subscribing waits
            // for the binding context to change.
            MainPage.BindingContextChanged += (sender, e) =>
            {
                var bindingContext = (BT_Inline.PageModels.CockpitProcessValuePageModel)MainPage.BindingContext;
                ((INotifyCollectionChanged)bindingContext.ProcessValueList).CollectionChanged += (object sender1, NotifyCollectionChangedEventArgs args) =>
                {
                    ScrollToCorrectItem(bindingContext);
                };
            };
        }

        /// <summary>
        /// Walks the list counting items before the first ID "4080". With no match the count ends
        /// at Count, and nothing scrolls. Example: with three items and the match second, index is
        /// 1; with no match, index is 3, equal to Count.
        /// </summary>
        private void ScrollToCorrectItem(BT_Inline.PageModels.CockpitProcessValuePageModel bindingContext)
        {
            int index = 0;
            
            foreach (ProcessValueModel item in bindingContext.ProcessValueList)
            {
                if (item.ID == "4080")
                {
                    break;
                }
                ++index;
            }
            if (index < bindingContext.ProcessValueList.Count)
            {
                pvListView.ScrollTo(bindingContext.ProcessValueList[index], ScrollToPosition.MakeVisible, false);
            }
        }

        /// <summary>
        /// Builds the view tree by hand: the process value header and bound list in grid row 2, and
        /// the last-event block in row 4. The event row and its separator show while
        /// ActiveEventsPresent is true, and the "no active events" label shows when it is false.
        /// </summary>
        private void InitializeComponent()
        {
            MainPage = this;

            Resources = new ResourceDictionary
            {
                { "EventStateToIconConverter", new EventStateToIconConverter() },
                { "InvertedBoolConverter", new InvertedBooleanConverter() }
            };

            var mainStack = new StackLayout();
            mainStack.SetDynamicResource(VisualElement.StyleProperty, "MainStackWithActionBarSubtitle");

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            scrollView.SetDynamicResource(VisualElement.BackgroundColorProperty, "DialogBackgroundColor");

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            mainGrid.SetDynamicResource(VisualElement.StyleProperty, "MainGridWithActionBarSubtitle");

            // Process values
            var processValuesTitle = new Label
            {
                Text = Translate("DlgProcessValues"),
                Margin = DialogMargin()
            };
            processValuesTitle.SetDynamicResource(VisualElement.StyleProperty, "zennetraDlgDescLabel");
            Grid.SetRow(processValuesTitle, 1);
            mainGrid.Children.Add(processValuesTitle);

            var processValueGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            processValueGrid.SetDynamicResource(VisualElement.StyleProperty, "MainGridWithActionBarSubtitle");
            Grid.SetRow(processValueGrid, 2);

            var processValueHeader = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HeightRequest = 40,
                Margin = new Thickness(0)
            };
            Grid.SetRow(processValueHeader, 0);

            var processValueHeaderGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) }
                }
            };
            processValueHeaderGrid.Children.Add(CreateHeaderLabel(Translate("DlgDescriptionLabel"), 0));
            processValueHeaderGrid.Children.Add(CreateHeaderLabel(Translate("DlgValueLabel"), 1));
            processValueHeaderGrid.Children.Add(CreateHeaderLabel(Translate("DlgUnitLabel"), 2));

            processValueHeader.Children.Add(processValueHeaderGrid);
            processValueHeader.Children.Add(CreateSeparator());
            processValueGrid.Children.Add(processValueHeader);

            pvListView = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            pvListView.SetBinding(ListView.ItemsSourceProperty, "ProcessValueList");
            pvListView.SetBinding(VisualElement.IsVisibleProperty, "IsProcessValueReceived");
            pvListView.SetBinding(ListView.SelectedItemProperty, "SelectedProcessValue", BindingMode.TwoWay);
            pvListView.SetDynamicResource(VisualElement.StyleProperty, "OneRowList");
            pvListView.SetBinding(VisualElement.HeightRequestProperty, "ListHeight");
            Grid.SetRow(pvListView, 1);

            pvListView.ItemTemplate = LoadDataTemplate();

            processValueGrid.Children.Add(pvListView);
            mainGrid.Children.Add(processValueGrid);

            // Last event
            var eventStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(eventStack, 4);

            var lastEventTitle = new Label
            {
                Text = Translate("DlgLastEvent"),
                Margin = DialogMargin()
            };
            lastEventTitle.SetDynamicResource(VisualElement.StyleProperty, "zennetraDlgDescLabel");
            eventStack.Children.Add(lastEventTitle);

            var eventHeaderGrid = new Grid();
            AddEventColumns(eventHeaderGrid);

            var idHeader = CreateHeaderLabel("ID", 0);
            idHeader.Margin = DialogMargin();
            eventHeaderGrid.Children.Add(idHeader);

            var descriptionHeader = CreateHeaderLabel(Translate("DlgDescriptionLabel"), 1);
            descriptionHeader.Margin = CellMargin();
            eventHeaderGrid.Children.Add(descriptionHeader);

            var modeHeader = CreateHeaderLabel("Mode", 2);
            modeHeader.Margin = CellMargin();
            eventHeaderGrid.Children.Add(modeHeader);

            var stateHeader = CreateHeaderLabel("St.", 3);
            stateHeader.Margin = CellMargin();
            eventHeaderGrid.Children.Add(stateHeader);

            eventStack.Children.Add(eventHeaderGrid);
            eventStack.Children.Add(CreateSeparator());

            var lastEventGrid = new Grid();
            lastEventGrid.SetBinding(VisualElement.IsVisibleProperty, "ActiveEventsPresent");
            AddEventColumns(lastEventGrid);
            lastEventGrid.RowDefinitions.Add(new RowDefinition());

            var eventTap = new TapGestureRecognizer();
            eventTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnEventItemClickedCommnad", source: MainPage));
            lastEventGrid.GestureRecognizers.Add(eventTap);

            var eventCode = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = DialogMargin()
            };
            eventCode.SetDynamicResource(VisualElement.StyleProperty, "OneRowListTitleLabel");
            eventCode.SetBinding(Label.TextProperty, "LastEventCode");
            Grid.SetColumn(eventCode, 0);
            lastEventGrid.Children.Add(eventCode);

            var eventDescription = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = CellMargin()
            };
            eventDescription.SetDynamicResource(VisualElement.StyleProperty, "TwoRowListTitleLabelStyle");
            eventDescription.SetBinding(Label.TextProperty, "LastEventDescription");
            Grid.SetColumn(eventDescription, 1);
            lastEventGrid.Children.Add(eventDescription);

            var eventMode = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = CellMargin()
            };
            eventMode.SetDynamicResource(VisualElement.StyleProperty, "OneRowListTitleLabel");
            eventMode.SetBinding(Label.TextProperty, "LastEventMode");
            Grid.SetColumn(eventMode, 2);
            lastEventGrid.Children.Add(eventMode);

            var eventState = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = CellMargin()
            };
            eventState.SetBinding(Image.SourceProperty, new Binding("LastEventState", converter: (IValueConverter)Resources["EventStateToIconConverter"]));
            Grid.SetColumn(eventState, 3);
            lastEventGrid.Children.Add(eventState);

            eventStack.Children.Add(lastEventGrid);

            var lastEventSeparator = CreateSeparator();
            lastEventSeparator.SetBinding(VisualElement.IsVisibleProperty, "ActiveEventsPresent");
            eventStack.Children.Add(lastEventSeparator);

            var noActiveEvents = new Label
            {
                Text = Translate("TxtNoActiveEvents"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(16, 12, 22, 10)
            };
            noActiveEvents.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            noActiveEvents.SetDynamicResource(VisualElement.StyleProperty, "zennetraDlgDescLabel");
            noActiveEvents.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActiveEventsPresent", converter: (IValueConverter)Resources["InvertedBoolConverter"]));
            eventStack.Children.Add(noActiveEvents);

            mainGrid.Children.Add(eventStack);

            scrollView.Content = mainGrid;
            mainStack.Children.Add(scrollView);
            Content = mainStack;
        }

        private static string Translate(string key)
        {
            // Passes the key through the extension's CurrentCulture property and casts what
            // ProvideValue returns to a string.
            return (string)new TranslateExtension { CurrentCulture = key }.ProvideValue(null);
        }

        private static Thickness DialogMargin()
        {
            // The OnIdiom value becomes a Thickness by the current device idiom: 16 horizontally
            // on phones, 24 on tablets.
            return new OnIdiom<Thickness>
            {
                Phone = new Thickness(16, 8, 16, 8),
                Tablet = new Thickness(24, 8, 24, 8)
            };
        }

        private static Thickness CellMargin()
        {
            return new OnIdiom<Thickness>
            {
                Phone = new Thickness(0, 8, 0, 8),
                Tablet = new Thickness(0, 8, 0, 8)
            };
        }

        private static Label CreateHeaderLabel(string text, int column)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = text
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabel");
            Grid.SetColumn(label, column);
            return label;
        }

        private static BoxView CreateSeparator()
        {
            var separator = new BoxView();
            separator.SetDynamicResource(VisualElement.StyleProperty, "zennetraSeparator");
            return separator;
        }

        /// <summary>
        /// Header and row grids share these star weights so their columns line up. The weights
        /// total 105, so the description column gets 45/105, about 43% of the width.
        /// </summary>
        private static void AddEventColumns(Grid grid)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
        }
    }
}
