/*
 * Builds the adapter page in code: a title bar, an editable tag entry, bound read-only labels and
 * a reset button, all wrapped in a scroll view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Controls;
using DrateMex.Converters;
using DrateMex.Extensions;

namespace DrateMex.Pages
{
    public partial class AdapterInfoPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// Two-way bound to NewPlugName and limited to 22 characters.
        /// </summary>
        private BorderlessEntry AppSecificTagEntry;
        private BoxView MultiAdaptorEntryBoxView;
        private Label lblvendor, lblvendortext, lblmacaddress;

        private void InitializeComponent()
        {
            string Translate(string key)
            {
                return (string)new TranslateExtension { CurrentCulture = key }.ProvideValue(null);
            }

            Label Caption(string text)
            {
                var label = new Label { Text = text };
                label.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
                label.SetDynamicResource(VisualElement.StyleProperty, "zennetraEntryLabel");
                label.Margin = new Thickness(24, 16, 24, 0);
                return label;
            }

            Label Value(string path, BindingMode mode = BindingMode.Default)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, path, mode);
                label.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                label.Margin = new Thickness(24, 0, 24, 0);
                return label;
            }

            var converters = new ResourceDictionary();
            converters.Add("EmptyStringToVisibilityConverter", new EmptyStringToVisibilityConverter());
            Resources = new ResourceDictionary();
            Resources.MergedDictionaries.Add(converters);

            // Title bar
            var titleBar = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var backButtonHolder = new StackLayout
            {
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-10, 0, 12, 0)
            };
            var backButton = new Image();
            backButton.SetDynamicResource(VisualElement.StyleProperty, "IconNavBack");
            backButton.HeightRequest = 40;
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += CustomBackButtonPressed;
            backButton.GestureRecognizers.Add(backTap);
            backButtonHolder.Children.Add(backButton);
            titleBar.Children.Add(backButtonHolder);

            var titleLabel = new Label { Text = Translate("DlgAdapterInformation") };
            titleLabel.SetDynamicResource(VisualElement.StyleProperty, "zennetraHeaderFont");
            titleLabel.SetDynamicResource(Label.TextColorProperty, "NavigationBarDefaultTextColor");
            titleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            titleLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            titleLabel.VerticalTextAlignment = TextAlignment.Center;
            titleBar.Children.Add(titleLabel);

            var menuButtonHolder = new StackLayout
            {
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 12, 0)
            };
            var menuButton = new Image
            {
                Source = "hambuergermenu.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 35,
                WidthRequest = 35
            };
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += OnHamBurgerButtonClicked;
            menuButton.GestureRecognizers.Add(menuTap);
            menuButtonHolder.Children.Add(menuButton);
            titleBar.Children.Add(menuButtonHolder);

            NavigationPage.SetTitleView(this, titleBar);

            // Page content
            var mainLayout = new StackLayout();
            // MainGridWithActionBarSubtitle is a Grid style; a StackLayout takes its background.
            mainLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "DialogBackgroundColor");
            mainLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            mainLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            mainLayout.Margin = new Thickness(0, 0, 0, 0);

            var tagGrid = new Grid
            {
                Margin = new Thickness(12, 16, 12, 0),
                VerticalOptions = LayoutOptions.Start
            };
            tagGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SelectedButtonBackgroundColor");
            tagGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            tagGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
            tagGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var tagLabel = new Label { Text = Translate("DlgAppSpecTag") };
            tagLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            tagLabel.SetDynamicResource(VisualElement.StyleProperty, "zennetraEntryLabel");
            tagLabel.HorizontalOptions = LayoutOptions.Fill;
            tagLabel.HorizontalTextAlignment = TextAlignment.Start;
            tagLabel.Margin = new Thickness(24, 12, 24, 10);
            tagGrid.Children.Add(tagLabel);

            AppSecificTagEntry = new BorderlessEntry { StyleId = "AppSecificTagEntry" };
            AppSecificTagEntry.SetBinding(Entry.TextProperty, "NewPlugName", BindingMode.TwoWay);
            AppSecificTagEntry.MaxLength = 22;
            AppSecificTagEntry.ClassId = "MultiAdaptorEntry";
            AppSecificTagEntry.Margin = new Thickness(24, 15, 24, 0);
            AppSecificTagEntry.FontSize = 16;
            AppSecificTagEntry.TextChanged += ZennetraEntry_TextChanged;
            AppSecificTagEntry.SetDynamicResource(Entry.TextColorProperty, "DefaultTextColor");
            Grid.SetRowSpan(AppSecificTagEntry, 3);
            tagGrid.Children.Add(AppSecificTagEntry);

            MultiAdaptorEntryBoxView = new BoxView { StyleId = "MultiAdaptorEntryBoxView" };
            Grid.SetRow(MultiAdaptorEntryBoxView, 2);
            MultiAdaptorEntryBoxView.SetDynamicResource(VisualElement.BackgroundColorProperty, "DefaultTextColor");
            tagGrid.Children.Add(MultiAdaptorEntryBoxView);

            mainLayout.Children.Add(tagGrid);

            var tagErrorLabel = new Label { Text = Translate("DlgPlugNameEntryLabelError") };
            tagErrorLabel.SetDynamicResource(VisualElement.StyleProperty, "zennetraEntryErrorLabel");
            tagErrorLabel.Margin = new Thickness(24, 0, 24, 0);
            tagErrorLabel.SetBinding(VisualElement.IsVisibleProperty, "IsNewPlugNameErrorVisible");
            mainLayout.Children.Add(tagErrorLabel);

            mainLayout.Children.Add(Caption(Translate("DlgProductName")));
            mainLayout.Children.Add(Value("ProductName"));

            mainLayout.Children.Add(Caption(Translate("DlgProductFamily")));
            mainLayout.Children.Add(Value("ProductText"));

            mainLayout.Children.Add(Caption(Translate("DlgVendor")));
            lblvendor = Value("Vendor");
            lblvendor.StyleId = "lblvendor";
            mainLayout.Children.Add(lblvendor);

            mainLayout.Children.Add(Caption(Translate("DlgTextVendor")));
            lblvendortext = Value("VendorText");
            lblvendortext.StyleId = "lblvendortext";
            mainLayout.Children.Add(lblvendortext);

            mainLayout.Children.Add(Caption(Translate("DlgMacAddress")));
            lblmacaddress = Value("MACAddress");
            lblmacaddress.StyleId = "lblmacaddress";
            mainLayout.Children.Add(lblmacaddress);

            mainLayout.Children.Add(Caption(Translate("DlgSerialNumber")));
            mainLayout.Children.Add(Value("SerialNumber"));

            mainLayout.Children.Add(Caption(Translate("DlgRevision")));
            mainLayout.Children.Add(Value("Revision"));

            var firmwareCaption = new Label
            {
                Text = (string)new pvrTranslateExtension { Text = "DlgPlugSWVersionLabel" }.ProvideValue(null)
            };
            firmwareCaption.SetDynamicResource(VisualElement.StyleProperty, "zennetraEntryLabel");
            firmwareCaption.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            firmwareCaption.Margin = new Thickness(24, 16, 24, 0);
            mainLayout.Children.Add(firmwareCaption);
            mainLayout.Children.Add(Value("PlugFirmwareVersion", BindingMode.OneWay));

            var resetButton = new GradientButton
            {
                Margin = new Thickness(12, 10, 12, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Translate("TxtResetFactorySettings")
            };
            resetButton.SetBinding(Button.CommandProperty, "OnRestoreFactorySettingsCommand");
            mainLayout.Children.Add(resetButton);

            Content = new ScrollView { Content = mainLayout };
        }
    }
}
