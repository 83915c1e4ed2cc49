/*
 * Builds in code a sensor simulation page. Its title bar has back and menu taps. It has two
 * matching temperature sections, each with unit buttons, a bound value label, a slider and a
 * low/high range row. A time picker and start/stop buttons follow, and everything sits inside a
 * scroll view. The constructor must call InitializeComponent first, because every control field is
 * assigned there. It then picks a sensor configuration, builds a TCCViewModel from it, fills the
 * button rows and sets the view model as BindingContext last, so the string-path bindings created
 * in the helpers resolve against it.
 */
using DrateMex.Base.MasterData;
using DrateMex.Base.MSADC;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Controls.SelectableButtons;
using DrateMex.Converters;
using DrateMex.Extensions;
using DrateMex.ViewModels.SensorPages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    public partial class TCCSimulationPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// Temperature section controls. Each field stays null until InitializeComponent assigns
        /// it, so the constructor can only touch them after that call.
        /// </summary>
        private DrateMex.Controls.SelectableButtons.SelectableButtons SelectableButtonsForSimulation;
        private Label TempValue;
        private Span TempValueUnit;
        private Slider TempSlider;
        private StackLayout TempStackLayout;
        /// <summary>
        /// Reference temperature section controls. They mirror the temperature section one for one
        /// and are built by the same helper methods.
        /// </summary>
        private DrateMex.Controls.SelectableButtons.SelectableButtons SelectableButtonsForSimulationRef;
        private Label RefTempLabel;
        private Span RefTempUnit;
        private Slider RefTempSlider;
        private StackLayout RefTempStack;
        private StackLayout STimeStack;
        private Picker TimePicker;
        /// <summary>
        /// Start/stop row, which reuses the unit-button control type with "START_SIMULATION" and
        /// "STOP_SIMULATION" as button values.
        /// </summary>
        private DrateMex.Controls.SelectableButtons.SelectableButtons SelectableButtonsForSimulationStartStop;

        /// <summary>
        /// Chooses the sensor, wires the label updates and fills the button rows. BindingContext is
        /// assigned at the end, after all controls hold their items.
        /// </summary>
        public TCCSimulationPage(FreshConnectVM vm) : base()
        {

            InitializeComponent();

            // Stays null when no channel matches, and is then passed to the TCCViewModel as null.
            SensorCurrentConfiguration sensorCurrentConfiguration = null;

            // A null channel list skips the search entirely.
            if (vm.MultiAdapter.Channels != null)
            {
                foreach (var channel in vm.MultiAdapter.Channels)
                {
                    // A channel qualifies only if it has a configuration, is connected and reports
                    // TemperatureSupported exactly 1. With channels [disconnected, connected with
                    // 1, connected with 1], the second is taken and the break ignores the third.
                    if (channel.SensorCurrentConfiguration != null && channel.SensorCurrentConfiguration.IsConnected && channel.SensorCurrentConfiguration.TemperatureSupported == 1)
                    {
                        sensorCurrentConfiguration = channel.SensorCurrentConfiguration;
                        break;
                    }
                }
            }
            TCCViewModel viewModel = new TCCViewModel(this, sensorCurrentConfiguration);

            // Assigned before the PropertyChanged handler below is attached, so this initial value
            // does not pass through that lambda.
            TempSlider.Value = vm.TempValue;
            // Keeps the value label in step with the slider. It writes the double's default
            // ToString, so a value of 21.25 shows as "21.25" with no rounding.
            TempSlider.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(TempSlider.Value))
                {
                    TempValue.Text = TempSlider.Value.ToString();

                }
            };
            // Same label sync for the reference slider, using its own label.
            RefTempSlider.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(RefTempSlider.Value))
                {
                    RefTempLabel.Text = RefTempSlider.Value.ToString();

                }
            };

            // Each entry pairs a localized display text with a BoardSystemUnits name as its value.
            SelectableButtonsForSimulation.SelectableButtonsList.Add(new SelectableButtonsModel(LanguageExtension.Localize("Meter"), BoardSystemUnits.Metric.ToString()));
            SelectableButtonsForSimulation.SelectableButtonsList.Add(new SelectableButtonsModel(LanguageExtension.Localize("Imperial"), BoardSystemUnits.Imperial.ToString()));
            // Selection is set by the localized display text, so it must match the text given to
            // the first entry exactly.
            SelectableButtonsForSimulation.SelectedButton = LanguageExtension.Localize("Meter");

            SelectableButtonsForSimulationRef.SelectableButtonsList.Add(new SelectableButtonsModel(LanguageExtension.Localize("Meter"), BoardSystemUnits.Metric.ToString()));
            SelectableButtonsForSimulationRef.SelectableButtonsList.Add(new SelectableButtonsModel(LanguageExtension.Localize("Imperial"), BoardSystemUnits.Imperial.ToString()));
            SelectableButtonsForSimulationRef.SelectedButton = LanguageExtension.Localize("Meter");

            // No SelectedButton is set for this row, so neither Start nor Stop is preselected
            // here.
            SelectableButtonsForSimulationStartStop.SelectableButtonsList.Add(new SelectableButtonsModel(LanguageExtension.Localize("Start"), "START_SIMULATION"));
            SelectableButtonsForSimulationStartStop.SelectableButtonsList.Add(new SelectableButtonsModel(LanguageExtension.Localize("Stop"), "STOP_SIMULATION"));

            // Set last so the range, text and value bindings created in InitializeComponent
            // resolve against this view model.
            BindingContext = viewModel;
        }

        /// <summary>
        /// Creates the full visual tree top to bottom and stores the controls the constructor needs
        /// in fields. Both temperature sections come from the same helpers and differ only in
        /// titles, binding paths and slider handlers.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("SliderValueConverter", new SliderValueConverter());
            ClassId = "Simulation";

            NavigationPage.SetTitleView(this, CreateTitleView());

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(24)
            };

            // Temperature section
            content.Children.Add(CreateSectionTitle("Simulation - TEMP"));

            SelectableButtonsForSimulation = CreateUnitButtons(new Thickness(0, 10, 0, 10));
            content.Children.Add(SelectableButtonsForSimulation);

            TempValueUnit = new Span { Text = " °C" };
            TempValue = CreateValueLabel("Temprature", TempValueUnit);
            content.Children.Add(TempValue);

            TempSlider = CreateTemperatureSlider(TempSlider_ValueChanged);
            content.Children.Add(TempSlider);

            TempStackLayout = CreateRangeStack();
            content.Children.Add(TempStackLayout);

            content.Children.Add(CreateSeparator());

            // Reference temperature section
            content.Children.Add(CreateSectionTitle("Simulation - REF_TEMP"));

            SelectableButtonsForSimulationRef = CreateUnitButtons(new Thickness(0, 10, 0, 10));
            content.Children.Add(SelectableButtonsForSimulationRef);

            RefTempUnit = new Span { Text = " °C" };
            RefTempLabel = CreateValueLabel("ReferenceTemprature", RefTempUnit);
            content.Children.Add(RefTempLabel);

            RefTempSlider = CreateTemperatureSlider(RefTempSlider_ValueChanged);
            content.Children.Add(RefTempSlider);

            RefTempStack = CreateRangeStack();
            content.Children.Add(RefTempStack);

            content.Children.Add(CreateSeparator());

            // Simulation time section
            STimeStack = CreateTimeStack();
            content.Children.Add(STimeStack);

            SelectableButtonsForSimulationStartStop = CreateUnitButtons(new Thickness(0, 30, 0, 10));
            content.Children.Add(SelectableButtonsForSimulationStartStop);

            Content = new ScrollView { Content = content };
        }

        /// <summary>
        /// Replaces the navigation bar content with a horizontal row holding a back icon, a title
        /// and a menu icon, each icon wired to its own tap handler.
        /// </summary>
        private View CreateTitleView()
        {
            var titleView = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The negative left margin pulls the back icon 10 units toward the screen edge.
            var backStack = new StackLayout
            {
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-10, 0, 12, 0)
            };
            var backImage = new Image();
            // The style is taken as a dynamic resource, so a theme change restyles the icon
            // without rebuilding the view.
            backImage.SetDynamicResource(VisualElement.StyleProperty, "IconNavBack");
            backImage.HeightRequest = 40;
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += CustomBackButtonPressed;
            backImage.GestureRecognizers.Add(backTap);
            backStack.Children.Add(backImage);
            titleView.Children.Add(backStack);

            // The title text is fixed here, while its color follows the theme resource set next.
            var titleLabel = new Label
            {
                Text = "Simulation",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            titleLabel.SetDynamicResource(Label.TextColorProperty, "NavigationBarDefaultTextColor");
            titleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            titleLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            titleLabel.VerticalTextAlignment = TextAlignment.Center;
            titleView.Children.Add(titleLabel);

            // EndAndExpand pushes the menu icon to the right end of the row.
            var menuStack = new StackLayout
            {
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 12, 0)
            };
            var menuImage = new Image();
            menuImage.SetDynamicResource(VisualElement.StyleProperty, "ImageHemburger");
            menuImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            menuImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
            menuImage.HeightRequest = 35;
            menuImage.WidthRequest = 35;
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += OnHamBurgerButtonClicked;
            menuImage.GestureRecognizers.Add(menuTap);
            menuStack.Children.Add(menuImage);
            titleView.Children.Add(menuStack);

            return titleView;
        }

        /// <summary>
        /// Section heading with a fixed font size of 18 and a themed color.
        /// </summary>
        private static Label CreateSectionTitle(string text)
        {
            var label = new Label { Text = text, FontSize = 18 };
            label.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            return label;
        }

        /// <summary>
        /// Shared by the unit rows and the start/stop row, which differ only by the margin passed
        /// in (30 above for start/stop, 10 for the unit rows).
        /// </summary>
        private static DrateMex.Controls.SelectableButtons.SelectableButtons CreateUnitButtons(Thickness margin)
        {
            return new DrateMex.Controls.SelectableButtons.SelectableButtons
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = margin
            };
        }

        /// <summary>
        /// Combines a bound value span with a fixed unit span. For example, with a value of 21
        /// bound to "Temprature", the label reads "21 °C". The unit span is also kept in a field by
        /// the caller, so its text can be changed without touching the value.
        /// </summary>
        private static Label CreateValueLabel(string bindingPath, Span unitSpan)
        {
            var label = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            label.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            label.HorizontalOptions = LayoutOptions.EndAndExpand;
            label.Padding = new Thickness(15, 0, 15, 2);

            var valueSpan = new Span();
            // The path resolves against whatever BindingContext the page receives, which the
            // constructor sets.
            valueSpan.SetBinding(Span.TextProperty, bindingPath);

            var formattedText = new FormattedString();
            formattedText.Spans.Add(valueSpan);
            formattedText.Spans.Add(unitSpan);
            label.FormattedText = formattedText;
            return label;
        }

        /// <summary>
        /// Both sliders come from this helper, so they share the AutomationId "TempSlider" and bind
        /// to the same TempratureLowRange and TempratureHighRange properties.
        /// </summary>
        private static Slider CreateTemperatureSlider(EventHandler<ValueChangedEventArgs> valueChanged)
        {
            var slider = new Slider
            {
                AutomationId = "TempSlider",
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            slider.ValueChanged += valueChanged;
            slider.SetDynamicResource(Slider.ThumbColorProperty, "SliderThumbColor");
            slider.SetDynamicResource(Slider.MaximumTrackColorProperty, "DefaultTextColor");
            slider.SetDynamicResource(Slider.MinimumTrackColorProperty, "SliderThumbColor");
            slider.SetBinding(Slider.MinimumProperty, "TempratureLowRange");
            slider.SetBinding(Slider.MaximumProperty, "TempratureHighRange");
            // On iOS only, a custom thumb image and side margins are applied. Other platforms keep
            // the default thumb.
            if (Device.RuntimePlatform == Device.iOS)
            {
                slider.ThumbImageSource = "slider-default7-handle.png";
                slider.Margin = new Thickness(12, 0, 12, 0);
            }
            return slider;
        }

        /// <summary>
        /// The row shows the bound low-range text at the left edge and the high-range text at the
        /// right edge.
        /// </summary>
        private static StackLayout CreateRangeStack()
        {
            var rangeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 0, 15, 2)
            };

            var lowLabel = new Label();
            lowLabel.SetBinding(Label.TextProperty, "TempratureLowRangeText");
            lowLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            lowLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            rangeStack.Children.Add(lowLabel);

            var highLabel = new Label();
            highLabel.SetBinding(Label.TextProperty, "TempratureHighRangeText");
            highLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            highLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            rangeStack.Children.Add(highLabel);

            return rangeStack;
        }

        /// <summary>
        /// A 2-unit-high themed line with 30 units of space above and below, used between sections.
        /// </summary>
        private static BoxView CreateSeparator()
        {
            var separator = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand };
            separator.SetDynamicResource(BoxView.ColorProperty, "FadedTextColor");
            separator.HeightRequest = 2;
            separator.Margin = new Thickness(16, 30, 16, 30);
            return separator;
        }

        /// <summary>
        /// Lays out a label beside a 2x2 grid. The picker spans the whole grid, the underline fills
        /// the thin second row, and the arrow sits over the narrower right column.
        /// </summary>
        private StackLayout CreateTimeStack()
        {
            var timeStack = new StackLayout
            {
                HeightRequest = 60,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 30
            };

            var timeLabel = new Label { Text = "S.Time" };
            timeLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            timeLabel.FontSize = 18;
            timeLabel.Margin = new Thickness(0, 30, 0, 0);
            timeStack.Children.Add(timeLabel);

            var timeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 14, 0)
            };
            // The columns split 3:1, so the arrow's column takes a quarter of the grid width.
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The second row is 1 unit tall and holds only the underline, which requests a height
            // of 2.
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            TimePicker = new Picker
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 180,
                Title = "Select time"
            };
            Grid.SetColumnSpan(TimePicker, 2);
            Grid.SetRowSpan(TimePicker, 2);
            // The handler receives a change of index. Item order matters because the index maps to
            // this list, for example index 5 is "10 min.".
            TimePicker.SelectedIndexChanged += TimePicker_SelectedIndexChanged;
            TimePicker.SetDynamicResource(VisualElement.BackgroundColorProperty, "SelectedButtonBackgroundColor");
            TimePicker.SetDynamicResource(Picker.TextColorProperty, "DefaultTextColor");
            // Items are plain display strings. Nothing here stores a numeric duration alongside
            // them.
            foreach (var time in new[] { "1 min.", "2 min.", "3 min.", "4 min.", "5 min.", "10 min.", "15 min.", "20 min.", "30 min.", "45 min.", "60 min." })
            {
                TimePicker.Items.Add(time);
            }
            timeGrid.Children.Add(TimePicker);

            var underline = new BoxView();
            underline.SetDynamicResource(VisualElement.BackgroundColorProperty, "DefaultTextColor");
            Grid.SetRow(underline, 1);
            Grid.SetColumnSpan(underline, 2);
            underline.WidthRequest = 180;
            underline.HorizontalOptions = LayoutOptions.EndAndExpand;
            underline.Margin = new Thickness(1, 0, 1, 0);
            underline.VerticalOptions = LayoutOptions.Fill;
            underline.HeightRequest = 2;
            // The underline is shown only on iOS. Elsewhere it stays in the grid but is hidden.
            underline.IsVisible = Device.RuntimePlatform == Device.iOS;
            timeGrid.Children.Add(underline);

            var arrowImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 30,
                HeightRequest = 30
            };
            arrowImage.SetDynamicResource(VisualElement.StyleProperty, "ImageArrow");
            // The 90-degree rotation turns the arrow image sideways from how its resource draws
            // it.
            arrowImage.Rotation = 90;
            Grid.SetRowSpan(arrowImage, 2);
            Grid.SetColumn(arrowImage, 1);
            arrowImage.VerticalOptions = LayoutOptions.Center;
            arrowImage.Margin = new Thickness(10, 0, 10, 0);
            timeGrid.Children.Add(arrowImage);

            timeStack.Children.Add(timeGrid);
            return timeStack;
        }
    }
}
