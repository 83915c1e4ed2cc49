/*
 * Builds the recording settings page in code. It has a title bar with back and menu icons, header
 * texts, and a four-row grid. The grid holds sample rate and sample time inputs, a list of options
 * for full memory, and stop and record buttons. Most controls bind by property path to the page's
 * binding context, which supplies values, error flags, enabled states and commands. Entry and
 * picker change events are routed through an event-to-command behavior to validate commands.
 * Static factory methods build the repeated pieces, so both setting rows share one layout.
 */
using DrateMex.Classes;
using DrateMex.Controls;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Converters;
using DrateMex.Extensions;
using DrateMex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    public partial class RecordingSettingsPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// Assigned in InitializeComponent, so they stay null until it has run.
        /// </summary>
        private Picker dlgRatePicker, dlgTimePicker;
        private StackLayout MainStack, LocalSegmentList;

        /// <summary>
        /// Builds the view tree from the leaves up and assigns Content last. The time row, memory
        /// stack and button row get grid rows 1 to 3 through attached properties, while the rate
        /// row stays in the default row 0.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "ImageConverter", new BoolToRadioImageConverter() }
            };

            // Navigation bar
            var backIcon = new Image { HeightRequest = 40 };
            backIcon.SetDynamicResource(VisualElement.StyleProperty, "IconNavBack");
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += CustomBackButtonPressed;
            backIcon.GestureRecognizers.Add(backTap);

            var backStack = new StackLayout
            {
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-10, 0, 12, 0),
                Children = { backIcon }
            };

            var titleLabel = new Label
            {
                Text = Translate("DlgPlugRecordingTitle"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetDynamicResource(VisualElement.StyleProperty, "zennetraHeaderFont");
            titleLabel.SetDynamicResource(Label.TextColorProperty, "NavigationBarDefaultTextColor");

            var menuIcon = new Image
            {
                Source = "hambuergermenu.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 35,
                WidthRequest = 35
            };
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += OnHamBurgerButtonClicked;
            menuIcon.GestureRecognizers.Add(menuTap);

            var menuStack = new StackLayout
            {
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 12, 0),
                Children = { menuIcon }
            };

            var titleView = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { backStack, titleLabel, menuStack }
            };
            NavigationPage.SetTitleView(this, titleView);

            // Header texts
            var headerLabel = new Label
            {
                Text = Translate("DlgBluetoothAdapter"),
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new OnIdiom<Thickness> { Phone = new Thickness(16, 8, 16, 8), Tablet = new Thickness(16, 8, 16, 8) }
            };
            headerLabel.SetDynamicResource(VisualElement.StyleProperty, "zennetraDlgHeaderLabel");

            var descriptionLabel = new Label { Text = Translate("DlgPlugRecordingDesc") };
            descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "zennetraDlgDescLabel");

            // Sample rate
            dlgRatePicker = CreatePicker("DlgRatePickerTitle", "ChoosenRateIndex", "ValidateRateValueCommand");
            var rateRow = CreateSettingRow(
                CreateFieldGrid(0, CreateCaptionLabel("DlgSampleRateValue"), new StackLayout
                {
                    Children =
                    {
                        CreateValueEntry("SampleRateValue", "RateValueError", "ValidateRateValueCommand"),
                        CreateErrorLabel("DlgEnterValidRateValue", "RateValueError")
                    }
                }),
                CreateFieldGrid(1, CreateCaptionLabel("DlgSampleRateUnit"), new StackLayout
                {
                    Children = { dlgRatePicker, CreatePickerLine() }
                }));

            // Sample time
            dlgTimePicker = CreatePicker("DlgTimePickerTitle", "ChoosenTimeIndex", "ValidateTimeValueCommand");
            var timeRow = CreateSettingRow(
                CreateFieldGrid(0, CreateCaptionLabel("DlgSampleTimeValue"), new StackLayout
                {
                    Children =
                    {
                        CreateValueEntry("SampleTimeValue", "TimeValueError", "ValidateTimeValueCommand"),
                        CreateErrorLabel("DlgEnterValidTimeValue", "TimeValueError"),
                        CreateErrorLabel("DlgWarningLowStorage", "WarningLowStorageError")
                    }
                }),
                CreateFieldGrid(1, CreateCaptionLabel("DlgSampleTimeUnit"), new StackLayout
                {
                    Children = { dlgTimePicker, CreatePickerLine() }
                }));
            Grid.SetRow(timeRow, 1);

            // Behaviour when memory is full
            var fullMemoryLabel = new Label { Text = Translate("DlgFullMemory") };
            fullMemoryLabel.SetDynamicResource(VisualElement.StyleProperty, "zennetraDlgHeaderLabel");

            var fullMemoryList = new ListView
            {
                Margin = new OnIdiom<Thickness> { Phone = new Thickness(0, 8, 0, 0), Tablet = new Thickness(0, 16, 0, 0) },
                ItemTemplate = CreateSegmentItemTemplate()
            };
            fullMemoryList.SetBinding(ListView.ItemsSourceProperty, "FullMemoryOptionsList");
            fullMemoryList.SetDynamicResource(VisualElement.StyleProperty, "OneRowItemList");
            fullMemoryList.SetBinding(VisualElement.HeightRequestProperty, "FullMemoryOptionsListHeight");
            fullMemoryList.SetBinding(VisualElement.IsEnabledProperty, "IsStartRecordingEnabled");
            fullMemoryList.Behaviors.Add(CreateCommandBehavior("ItemTapped", "SelectItem", "DataContext"));

            var fullMemoryStack = new StackLayout { Children = { fullMemoryLabel, fullMemoryList } };
            Grid.SetRow(fullMemoryStack, 2);

            // Buttons
            var stopButton = new GradientButton
            {
                Text = Translate("CmnStop"),
                Margin = new Thickness(0, 12, 0, 0)
            };
            stopButton.SetBinding(Button.CommandProperty, "StopPlugRecordingCommand");
            stopButton.SetBinding(VisualElement.IsEnabledProperty, "IsStopRecordingEnabled");
            Grid.SetColumn(stopButton, 0);

            var recordButton = new GradientButton
            {
                Text = Translate("DlgRecordTitle"),
                Margin = new Thickness(0, 12, 0, 0)
            };
            recordButton.SetBinding(Button.CommandProperty, "StartPlugRecordingCommand");
            recordButton.SetBinding(VisualElement.IsEnabledProperty, "IsStartRecordingEnabled");
            Grid.SetColumn(recordButton, 1);

            var buttonsRow = new Grid { ColumnSpacing = 0 };
            Grid.SetRow(buttonsRow, 3);
            buttonsRow.ColumnDefinitions.Add(new ColumnDefinition());
            buttonsRow.ColumnDefinitions.Add(new ColumnDefinition());
            buttonsRow.Children.Add(stopButton);
            buttonsRow.Children.Add(recordButton);

            var mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.Children.Add(rateRow);
            mainGrid.Children.Add(timeRow);
            mainGrid.Children.Add(fullMemoryStack);
            mainGrid.Children.Add(buttonsRow);

            MainStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new OnIdiom<Thickness> { Phone = new Thickness(16, 0, 16, 0), Tablet = new Thickness(16, 0, 16, 0) },
                Children = { mainGrid }
            };

            LocalSegmentList = new StackLayout
            {
                Children = { headerLabel, descriptionLabel, MainStack }
            };
            LocalSegmentList.SetDynamicResource(VisualElement.StyleProperty, "MainStackWithActionBarSubtitle");

            var scrollView = new ScrollView { Content = LocalSegmentList };
            scrollView.SetDynamicResource(VisualElement.BackgroundColorProperty, "DialogBackgroundColor");

            Content = scrollView;
        }

        private static string Translate(string key)
        {
            // Passes a null service provider and casts the result with an explicit string cast,
            // which throws if ProvideValue returns a non-string object.
            return (string)new TranslateExtension { CurrentCulture = key }.ProvideValue(null);
        }

        private static string TranslateText(string key)
        {
            // Same pattern through a different extension that takes the key as Text; used for
            // picker titles and error texts.
            return (string)new pvrTranslateExtension { Text = key }.ProvideValue(null);
        }

        private static Behavior CreateCommandBehavior(string eventName, string commandPath, string parameterPath)
        {
            // The event name is a fixed value, while the command and its parameter are bindings
            // resolved against the behavior's binding context.
            var behavior = new EventToCommandBehavior.EventToCommandBehavior();
            behavior.SetValue(EventToCommandBehavior.EventToCommandBehavior.EventNameProperty, eventName);
            behavior.SetBinding(EventToCommandBehavior.EventToCommandBehavior.CommandProperty, commandPath);
            behavior.SetBinding(EventToCommandBehavior.EventToCommandBehavior.CommandParameterProperty, parameterPath);
            return behavior;
        }

        private static Grid CreateSettingRow(View valueField, View unitField)
        {
            var grid = new Grid();
            // Disabling the whole row disables both its entry and its picker at once.
            grid.SetBinding(VisualElement.IsEnabledProperty, "IsStartRecordingEnabled");
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(valueField);
            grid.Children.Add(unitField);
            return grid;
        }

        private static Grid CreateFieldGrid(int column, View caption, View input)
        {
            var grid = new Grid();
            // The column index places this grid in one of the two equal columns that
            // CreateSettingRow defines.
            Grid.SetColumn(grid, column);
            // The caption row sizes to its text and the input takes the remaining height.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(input, 1);
            grid.Children.Add(caption);
            grid.Children.Add(input);
            return grid;
        }

        private static Label CreateCaptionLabel(string key)
        {
            var label = new Label
            {
                Text = Translate(key),
                LineBreakMode = LineBreakMode.WordWrap
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "zennetraEntryLabel");
            Grid.SetRow(label, 0);
            return label;
        }

        private static Label CreateErrorLabel(string key, string visibilityPath)
        {
            // The negative top margin pulls the error text up against the entry above it.
            var label = new Label
            {
                Text = TranslateText(key),
                Margin = new Thickness(4, -8, 4, 4)
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "zennetraEntryErrorLabel");
            label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return label;
        }

        private static CustomEntry CreateValueEntry(string valuePath, string errorPath, string validateCommandPath)
        {
            var entry = new CustomEntry
            {
                Keyboard = Keyboard.Numeric,
                Margin = new Thickness(0, 7, 0, 4)
            };
            entry.SetBinding(Entry.TextProperty, valuePath);
            entry.SetValue(CustomEntry.EntryWidthProperty, EntryWidthEnum.Half);
            entry.SetBinding(CustomEntry.ErrorStateProperty, errorPath);
            // Runs the validate command on every text change, passing the whole binding context
            // (path ".") as the parameter.
            entry.Behaviors.Add(CreateCommandBehavior("TextChanged", validateCommandPath, "."));
            return entry;
        }

        private static Picker CreatePicker(string titleKey, string indexPath, string validateCommandPath)
        {
            var picker = new Picker
            {
                Title = TranslateText(titleKey),
                Margin = CustomUserInterfaceHelper.PickerDefaultMargin
            };
            picker.SetDynamicResource(VisualElement.BackgroundColorProperty, "DialogBackgroundColor");
            picker.SetDynamicResource(Picker.TextColorProperty, "ButtonTextColor");
            picker.SetBinding(Picker.SelectedIndexProperty, indexPath);
            picker.Behaviors.Add(CreateCommandBehavior("SelectedIndexChanged", validateCommandPath, "."));
            return picker;
        }

        private static BoxView CreatePickerLine()
        {
            var line = new BoxView
            {
                HeightRequest = 1,
                Margin = new Thickness(0, 0, 0, 0)
            };
            line.SetDynamicResource(VisualElement.BackgroundColorProperty, "EntryLineColor");
            // The source expression is evaluated once when the line is created, so this binding
            // does not follow the page's binding context.
            line.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", source: CustomUserInterfaceHelper.PickerSeparatorLineVisible));
            return line;
        }
    }
}
