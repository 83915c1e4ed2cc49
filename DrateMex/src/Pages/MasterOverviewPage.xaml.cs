/*
 * Builds the master overview screen in code: a header tile with the master's details and a blink
 * toggle, above a two-column grid with one tile per port, all bound by path to the page model held
 * in BindingContext. The constructor hands three instance methods to static delegates so other
 * code can trigger them: dataLoaded adds the tiles, clearUi removes them, and generateTiles
 * rebuilds the header and container. GenerateUi must run before GenerateTiles, because the tiles
 * go into row 1 of the container that GenerateUi creates, under the header in row 0. OnAppearing
 * reads the page model, builds the slide menu, subscribes to its events and broadcasts a
 * "DataLoaded" message; OnDisappearing removes those subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DrateMex.POC_Area.Classes.IoTCoreClasses.Models;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Converters;
using BoolToColorConverter = DrateMex.Controls.SelectableButtons.BoolToColorConverter;
using DrateMex.Extensions;
using DrateMex.PageModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Controls.HamburgerSlideMenu;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterOverviewPage : MenuContainerPage
    {
        /// <summary>
        /// Converters are created once per page and shared by every tile. They are called directly
        /// to set each starting value and also passed to the bindings that keep those values in
        /// step.
        /// </summary>
        private readonly BoolToColorConverter _boolToColorConverter = new BoolToColorConverter();
        private readonly BoolToLabelColorConverter _boolToLabelColorConverter = new BoolToLabelColorConverter();
        private readonly BoolToOpacityConverter _opacityConverter = new BoolToOpacityConverter();
        private readonly InvertedBooleanConverter _invertedBoolConverter = new InvertedBooleanConverter();

        /// <summary>
        /// Set in OnAppearing by casting BindingContext. Until then it is null, and OnDisappearing,
        /// LoadUi and GenerateTiles all dereference it without a check.
        /// </summary>
        private MasterOverviewPageModel _viewModel;
        /// <summary>
        /// Outer two-row grid: the header frame is always child 0 in row 0, and the tile grid goes
        /// in row 1. GenerateUi replaces it, and ClearUiElements trims it back to the header.
        /// </summary>
        private Grid _gridContainer;
        private ScrollView _scrollviewer;
        /// <summary>
        /// Usable width in device-independent units, set by GenerateUi: pixel width divided by
        /// density, minus 10. For example, 1080 px at density 3 gives 360 - 10 = 350, and each tile
        /// is then 350 / 2 - 20 = 155 units square.
        /// </summary>
        private double _widthCalculated;
        /// <summary>
        /// Grid holding the port tiles, rebuilt on every GenerateTiles call and placed in row 1 of
        /// _gridContainer.
        /// </summary>
        private Grid _collectionGrid;

        /// <summary>
        /// Parameterless delegate types used only for the static hooks below.
        /// </summary>
        public delegate void ClearTiles();
        public delegate void ClearUi();
        public delegate void DataLoaded();
        public delegate void GenerateTilesDelegate();

        /// <summary>Static delegate used to load the data onto the Master Overview Tiles</summary>
        public static DataLoaded dataLoaded;
        /// <summary>Static delegate used to be called once a adapter is disconnected, to be cleared the ui immediately</summary>
        public static ClearUi clearUi;
        /// <summary>Static delegate used to be called once a replace IoDD option is selected on Cockpit screen, to be cleared the ui immediately(tiles).</summary>
        public static ClearTiles clearTiles;
        /// <summary>Static delegate used to Generate Ui during reading from DB by user(master overview tiles)</summary>
        public static GenerateTilesDelegate generateTiles;
        /// <summary>
        /// Constructor - Sets up the page and the static delegates
        /// </summary> 
        public MasterOverviewPage()
        {
            // InitializeComponent loads the XAML part first, so the navigation and safe-area
            // settings below apply to an initialised page.
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // These statics hold this instance's methods, so each new page overwrites the hooks
            // left by an earlier one. Calling dataLoaded runs GenerateTiles, not a data load.
            dataLoaded = GenerateTiles;
            clearUi = ClearUiElements;
            generateTiles = GenerateUi;
        }

        /// <summary>
        /// Sets up the slide menu and its events and notifies that the page is shown
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            DrateMex.Controls.HamburgerSlideMenu.HamburgerSlideMenu.SensorAppTag = string.Empty;

            // The as cast yields null when BindingContext is not a MasterOverviewPageModel, and
            // the next use of _viewModel would then throw NullReferenceException.
            _viewModel = BindingContext as MasterOverviewPageModel;

            // Clears the shared static list of graph points, so points collected on another screen
            // are not carried into this one.
            UIComponent.Shared.Common.zennetraGraphBase.GraphPoints.Clear();
            // Builds the slide menu through the page model and stores it in SlideMenu, whose
            // IsShown flag the show and hide handlers read.
            SlideMenu = _viewModel.GetMenu("other", 12);

            // These handlers are added each time the page appears and removed in OnDisappearing.
            // The pairing keeps a single subscription per appearance instead of stacking one more
            // on each visit.
            _viewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            _viewModel.HamburgerSlideMenu.MenuTapped += OnMenuTappedEvent;
            _viewModel.HamburgerSlideMenu.DisconnectTapped += HamburgerSlideMenu_DisconnectTapped;
            try
            {
                // Broadcasts with the page as sender so subscribers elsewhere can react once the
                // page is shown. Any exception raised by a subscriber is caught and only written
                // to the console.
                MessagingCenter.Send(this as ContentPage, "DataLoaded");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Removes the three handlers added in OnAppearing from the same HamburgerSlideMenu
        /// instance, so a page that is off screen no longer reacts to menu taps.
        /// </summary>
        protected override void OnDisappearing()
        {
            _viewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
            _viewModel.HamburgerSlideMenu.MenuTapped -= OnMenuTappedEvent;
            _viewModel.HamburgerSlideMenu.DisconnectTapped -= HamburgerSlideMenu_DisconnectTapped;
        }

        #region Events
        /// <summary>
        /// Handle hamburger menu show and hide
        /// </summary>
        /// <param name="sender">instance of object</param>
        /// <param name="eventArgs">events arguments</param>
        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            // Toggles the slide menu from its current IsShown state. Presumably wired to the
            // hamburger button in the XAML part.
            if (!SlideMenu.IsShown)
                ShowMenu();
            else
                HideMenu();
        }

        /// <summary>
        /// Closes the menu before asking the page model to disconnect. The null-conditional call
        /// skips the disconnect when no page model was read.
        /// </summary>
        private void HamburgerSlideMenu_DisconnectTapped(object sender, EventArgs e)
        {
            HideMenu();

            _viewModel?.OnDisconnectClicked();
        }

        /// <summary>
        /// Hides the drawer only if it is open, so a close tap on a closed drawer does nothing.
        /// </summary>
        private void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
                HideMenu();
        }

        private void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            HideMenu();

            // The as cast followed by .EventValue throws NullReferenceException when the arguments
            // are not HamburgerEventArgs<string>. Tags other than the two cases below only close
            // the menu.
            var tag = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (tag)
            {
                case "recording_data":
                    HideMenu();

                    _viewModel?.NavigateToRecordingData();
                    break;

                case "recording_settings":
                    HideMenu();

                    _viewModel?.NavigateToRecordingSettings();
                    break;
            }
        }

        /// <summary>
        /// Pops this page off the navigation stack. As an async void handler, any failure in
        /// PopAsync is not observed by the caller.
        /// </summary>
        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Keeps only child 0, which is the header frame because GenerateHeaderTemplate adds it
        /// first, and drops the tile grid along with any later children. With a null container or
        /// just the header present, nothing changes. All exceptions are swallowed.
        /// </summary>
        private void ClearUiElements()
        {
            try
            {
                if (_gridContainer != null)
                {
                    if (_gridContainer.Children.Count > 1)
                    {
                        View headerTile = _gridContainer.Children[0];
                        _gridContainer.Children.Clear();
                        _gridContainer.Children.Add(headerTile);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Common load page method - Generate the UI elements for the Master Overview page
        /// </summary>
        private void LoadUi()
        {
            // The rebuild runs on the UI thread because it replaces page content and adds
            // controls. The old scroll content is detached first so the previous container can be
            // released.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_scrollviewer != null)
                {
                    _gridContainer = null;
                    _scrollviewer.Content = null;
                }
                // Subscribes to the binding model's changes so that a new PortList or BindingModel
                // triggers GenerateUi. Each call to LoadUi adds one more subscription.
                _viewModel.BindingModel.PropertyChanged += BindingModel_PropertyChanged;
                GenerateUi();
            });
        }

        /// <summary>
        /// Method to Create Master Overview UI
        /// </summary>
        private void GenerateUi()
        {
            // DeviceDisplay reports pixels; dividing by density below converts them to the
            // device-independent units that Xamarin.Forms layout uses.
            var screenWidth = DeviceDisplay.MainDisplayInfo.Width;
            var screenPixelDensity = DeviceDisplay.MainDisplayInfo.Density;
            var screenHeight = DeviceDisplay.MainDisplayInfo.Height;

            _widthCalculated = screenWidth / screenPixelDensity;

            var paddingHorizontal = 10;
            _widthCalculated = _widthCalculated - paddingHorizontal;

            // Row 0 is fixed at 100 units for the header (which asks for 98 itself); row 1 takes
            // the rest and later holds the tile grid. The new container starts with no tiles, so
            // GenerateTiles must run again after each rebuild.
            _gridContainer = new Grid
            {
                WidthRequest = _widthCalculated,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                Margin = new Thickness(0),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = 100 },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
            }

            };
            GenerateHeaderTemplate(_gridContainer);

            // The scroll height is the screen height in device-independent units minus 20, so the
            // tile grid can scroll vertically while horizontal scrolling stays hidden.
            _scrollviewer = new ScrollView { HorizontalScrollBarVisibility = ScrollBarVisibility.Never, VerticalScrollBarVisibility = ScrollBarVisibility.Default, HeightRequest = (screenHeight / screenPixelDensity) - 20 };
            _scrollviewer.Content = _gridContainer;

            // Replaces the whole page content, including anything declared in XAML, with the
            // scroll view.
            this.Content = _scrollviewer;
        }

        /// <summary>
        /// Method to Create Tiles for Master Overview page and add to collectionview
        /// </summary>
        private void GenerateTiles()
        {
            // The 10-unit bottom margin leaves space below the last tile row. The two equal star
            // columns split the width in half for a two-tile layout.
            _collectionGrid = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            _collectionGrid.ColumnDefinitions = new ColumnDefinitionCollection() {
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star)},
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star)}
            };
            _collectionGrid.RowDefinitions = new RowDefinitionCollection();
            //calculate row and add for dynamically
            for (int i = 0; i < _viewModel.BindingModel.PortList.Count / 2; i++)
            {
                _collectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            int rowIndex = 0;
            int gridColumnIndex = 0;
            // Declared outside the loop but assigned a new Image inside the
            // IsMultiConnectedToThisPort branches. They are added to the tile only under that same
            // condition, so a tile never receives an image built for an earlier tile.
            Image connectedMarker = new Image();
            Image newFileImage = new Image();
            foreach (var tile in _viewModel.BindingModel.PortList)
            {
                // Wraps to the next row after two tiles. For example, the tile at loop index 4
                // arrives with gridColumnIndex 2, which resets to column 0 and advances rowIndex
                // to 2.
                if (gridColumnIndex >= 2)
                {
                    gridColumnIndex = 0;
                    rowIndex++;
                }
                // The square size comes from _widthCalculated, so GenerateUi must have set it
                // first. The starting opacity is computed once here and then kept in step by the
                // binding below.
                Frame farmeElement = new Frame
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    CornerRadius = 0F,
                    BorderColor = (Color)Application.Current.Resources["TileBorder"],
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 20, 0, 0),
                    HasShadow = false,
                    Opacity = Convert.ToDouble(_opacityConverter.Convert(tile.IsDeviceAvailable, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture)),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = (_widthCalculated / 2) - 20,
                    WidthRequest = (_widthCalculated / 2) - 20
                };
                AddGradient(farmeElement);

                // Each binding path indexes PortList with PortNo - 1. This assumes port 1 sits at
                // index 0, port 2 at index 1, and so on; if that ordering breaks, a tile shows
                // another port's data.
                var portAvailablityBinding = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].IsDeviceAvailable", BindingMode.Default,
                   converter: _opacityConverter);

                farmeElement.SetBinding(View.OpacityProperty, portAvailablityBinding);

                // Tile layout: column 0 stretches and column 1 sizes to the marker icon. Rows are
                // port details at the top, a stretching middle and the measured value at the
                // bottom.
                var mainGrid = new Grid { Padding = new Thickness(10) };
                mainGrid.ColumnDefinitions = new ColumnDefinitionCollection() {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                };
                mainGrid.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition{Height = new GridLength(10, GridUnitType.Star)},
                    new RowDefinition { Height = GridLength.Auto}
                };
                var portInformationLayout = new StackLayout();
                Grid.SetRow(portInformationLayout, 0);
                Grid.SetColumn(portInformationLayout, 0);
                // Each label's colour is set directly from the current IsDeviceAvailable value and
                // then bound through the same converter, so it follows later changes in
                // availability.
                var label1 = new Label
                {
                    TextColor = (Color)_boolToLabelColorConverter.Convert(tile.IsDeviceAvailable, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture),
                    FontSize = 12
                };

                var bindPort = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].PortNumber", BindingMode.Default);

                label1.SetBinding(Label.TextProperty, bindPort);

                var lblPortBinding = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].IsDeviceAvailable", BindingMode.Default,
                       converter: _boolToLabelColorConverter);

                label1.SetBinding(Label.TextColorProperty, lblPortBinding);

                var label2 = new Label { TextColor = (Color)_boolToLabelColorConverter.Convert(tile.IsDeviceAvailable, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture), MinimumHeightRequest = 50, Margin = new Thickness(0, 15, 0, 0), LineBreakMode = LineBreakMode.WordWrap, FontSize = 12 };

                var bindAppTagValue = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].ApplicationTag", BindingMode.Default);

                label2.SetBinding(Label.TextProperty, bindAppTagValue);

                var tileAppBinding = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].IsDeviceAvailable", BindingMode.Default,
                   converter: _boolToLabelColorConverter);

                label2.SetBinding(Label.TextColorProperty, tileAppBinding);

                var label3 = new Label { TextColor = (Color)_boolToLabelColorConverter.Convert(tile.IsDeviceAvailable, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture), MinimumHeightRequest = 50, LineBreakMode = LineBreakMode.WordWrap, FontSize = 12 };

                var bindTileValue = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].ArticleNumber", BindingMode.Default);

                label3.SetBinding(Label.TextProperty, bindTileValue);

                var tileArticleBinding = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].IsDeviceAvailable", BindingMode.Default,
                   converter: _boolToLabelColorConverter);

                label3.SetBinding(Label.TextColorProperty, tileArticleBinding);

                portInformationLayout.Children.Add(label1);
                portInformationLayout.Children.Add(label2);
                portInformationLayout.Children.Add(label3);

                var secondaryIconsLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // The icon stack sits in the middle row, which has the star height, so it takes up
                // the space between the details and the value.
                Grid.SetRow(secondaryIconsLayout, 1);

                if (tile.IsMultiConnectedToThisPort)
                {
                    // Loads the themed adapter marker through ImageResourceExtension, passing a
                    // null service provider to ProvideValue. The marker is placed top right in
                    // column 1.
                    var imageConnected = new DrateMex.Extensions.ImageResourceExtension()
                    {
                        Source = App.ThemedIconPath + ".adapter_marker.png"
                    };
                    connectedMarker = new Image();
                    connectedMarker.HeightRequest = 40;
                    connectedMarker.WidthRequest = 40;
                    connectedMarker.VerticalOptions = LayoutOptions.StartAndExpand;
                    connectedMarker.HorizontalOptions = LayoutOptions.EndAndExpand;

                    connectedMarker.Source = (ImageSource)imageConnected.ProvideValue(null);

                    Grid.SetRow(connectedMarker, 0);
                    Grid.SetColumn(connectedMarker, 1);
                }

                if (tile.IsMultiConnectedToThisPort)
                {
                    var newFileImageUri = App.ThemedIconPath + ".recording.png";
                    var newFileImageResource = new ImageResourceExtension
                    {
                        Source = newFileImageUri
                    };
                    newFileImage = new Image();
                    newFileImage.HeightRequest = 40;
                    newFileImage.WidthRequest = 40;
                    newFileImage.VerticalOptions = LayoutOptions.StartAndExpand;
                    newFileImage.HorizontalOptions = LayoutOptions.StartAndExpand;

                    newFileImage.Source = (ImageSource)newFileImageResource.ProvideValue(null);

                    // This path has no BindingModel or PortList prefix, so it resolves against the
                    // inherited binding context, the page model itself. Every multi-connected tile
                    // therefore shows or hides its recording icon on the same
                    // IsRecordingInProgress flag.
                    var recordingInProgressBinding = new Binding($"IsRecordingInProgress", BindingMode.Default);
                    newFileImage.SetBinding(Image.IsVisibleProperty, recordingInProgressBinding);

                    Grid.SetRow(newFileImage, 2);
                    Grid.SetColumn(newFileImage, 0);
                }

                // The value label spans both columns of the bottom row and is right-aligned. It
                // shares that cell with the recording icon, which is aligned to the start.
                var measurePrimaryValueLabel = new Label { HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.EndAndExpand, TextColor = (Color)_boolToLabelColorConverter.Convert(tile.IsDeviceAvailable, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture), FontSize = 16 };

                // ProcessValueIn is passed through a new DotToCommaValueConverter created for each
                // tile before it is shown as text.
                var bindPrimaryValue = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].ProcessValueIn", BindingMode.Default,
                    converter: new DotToCommaValueConverter());

                measurePrimaryValueLabel.SetBinding(Label.TextProperty, bindPrimaryValue);

                var tilePrimaryValueBinding = new Binding($"BindingModel.PortList[{tile.PortNo - 1}].IsDeviceAvailable", BindingMode.Default,
                   converter: _boolToLabelColorConverter);

                measurePrimaryValueLabel.SetBinding(Label.TextColorProperty, tilePrimaryValueBinding);

                Grid.SetRow(measurePrimaryValueLabel, 2);
                Grid.SetColumn(measurePrimaryValueLabel, 0);
                Grid.SetColumnSpan(measurePrimaryValueLabel, 2);

                mainGrid.Children.Add(portInformationLayout);
                mainGrid.Children.Add(secondaryIconsLayout);

                // The marker and recording icon are only added for a port with
                // IsMultiConnectedToThisPort set, matching the branches that created them.
                if (tile.IsMultiConnectedToThisPort)
                {
                    mainGrid.Children.Add(connectedMarker);
                }

                if (tile.IsMultiConnectedToThisPort)
                {
                    mainGrid.Children.Add(newFileImage);
                }

                mainGrid.Children.Add(measurePrimaryValueLabel);
                mainGrid.Children.Add(measurePrimaryValueLabel);

                farmeElement.Content = mainGrid;
                // A tap runs NavigateToCockpitScreenCommand from the inherited binding context and
                // passes this tile's port object as the parameter.
                TapGestureRecognizer tapGestureRecognizerForTile = new TapGestureRecognizer();
                tapGestureRecognizerForTile.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateToCockpitScreenCommand");
                tapGestureRecognizerForTile.CommandParameter = tile;
                farmeElement.GestureRecognizers.Add(tapGestureRecognizerForTile);

                // Places the tile in the cell computed by the wrap logic above, then moves to the
                // next column.
                Grid.SetRow(farmeElement, rowIndex);
                Grid.SetColumn(farmeElement, gridColumnIndex);
                _collectionGrid.Children.Add(farmeElement);
                gridColumnIndex += 1;
            }

            // _gridContainer must already exist, or this throws NullReferenceException. A second
            // call without ClearUiElements in between adds a second tile grid to row 1 on top of
            // the first.
            Grid.SetRow(_collectionGrid, 1);
            _gridContainer.Children.Add(_collectionGrid);
        }

        /// <summary>
        /// Method to Create Header for Page
        /// </summary>
        /// <param name="gridContainer"></param>
        private void GenerateHeaderTemplate(Grid gridContainer)
        {
            // The row heights 2 + 40 + 20 add up to this 98-unit request, which fits inside the
            // 100-unit header row of the container.
            var masterSubGrid = new Grid { HeightRequest = 98 };

            var menuframeElement = new Frame
            {
                CornerRadius = 0F,
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HasShadow = false,
                Margin = new Thickness(10, 10, 10, 0)
            };
            // A 2-unit strip in the progress-bar colour forms the top row of the header.
            var borderBoxView = new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = (Color)Application.Current.Resources["ProgressbarForegroundColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            AddGradient(menuframeElement);
            menuframeElement.BorderColor = (Color)Application.Current.Resources["TileBorder"];

            masterSubGrid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = (GridLength) 2},
                new RowDefinition { Height = (GridLength) 40},
                new RowDefinition { Height = (GridLength) 20}
            };

            ImageResourceExtension connectedImageResourceExt = new DrateMex.Extensions.ImageResourceExtension
            {
                Source = App.ThemedIconPath + ".blink.png"
            };

            ImageResourceExtension blinkSelectedImageResourceExt = new DrateMex.Extensions.ImageResourceExtension
            {
                Source = App.ThemedIconPath + ".blink_orange.png"
            };

            // Shows BindingModel.AppSpecTag in the 40-unit middle row, beside the blink images.
            var tileLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, TextColor = (Color)Application.Current.Resources["MOSTextColor"], Margin = new Thickness(10, 0, 10, 0) };
            Grid.SetRow(tileLabel, 1);

            var bindLabelValue = new Binding("BindingModel.AppSpecTag", BindingMode.Default);

            tileLabel.SetBinding(Label.TextProperty, bindLabelValue);

            // The off and on images share row 1. Visibility is bound to IsBlinkStarted and its
            // inverse, so only one of them shows at a time: tapping the off image starts blinking
            // and tapping the on image stops it. Using nameof ties the command path to the page
            // model's property names.
            var blinkBoxOff = new Image { Style = Application.Current.Resources["BlinkOffImage"] as Style };
            Grid.SetRow(blinkBoxOff, 1);

            var bindingBlinkOff = new Binding("IsBlinkStarted", BindingMode.Default, converter: _invertedBoolConverter);

            blinkBoxOff.SetBinding(Image.IsVisibleProperty, bindingBlinkOff);

            var offTapGesture = new TapGestureRecognizer();
            offTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MasterOverviewPageModel.StartBlinkingCommand));
            blinkBoxOff.GestureRecognizers.Add(offTapGesture);

            var blinkBoxOn = new Image { Style = Application.Current.Resources["BlinkOnImage"] as Style };
            Grid.SetRow(blinkBoxOn, 1);

            var bindingBlinkOn = new Binding("IsBlinkStarted", BindingMode.Default);

            blinkBoxOn.SetBinding(Image.IsVisibleProperty, bindingBlinkOn);

            var onTapGesture = new TapGestureRecognizer();
            onTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MasterOverviewPageModel.StopBlinkingCommand));
            blinkBoxOn.GestureRecognizers.Add(onTapGesture);

            // The bottom row shows the master article number on the left and the IP address pushed
            // to the right by EndAndExpand.
            var infoGrid = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10, 0, 10, 0) };
            Grid.SetRow(infoGrid, 2);

            var labelMasterMode = new Label { FontSize = 16, TextColor = (Color)Application.Current.Resources["MOSTextColor"] };

            var bindRBGMArt = new Binding("BindingModel.MasterArticleNumber", BindingMode.Default);

            labelMasterMode.SetBinding(Label.TextProperty, bindRBGMArt);

            infoGrid.Children.Add(labelMasterMode);

            var labelMasterIpAddress = new Label { FontSize = 16, HorizontalOptions = LayoutOptions.EndAndExpand, TextColor = (Color)Application.Current.Resources["MOSTextColor"] };

            var bindMasterIPAddress = new Binding("BindingModel.IpAddress", BindingMode.Default);

            labelMasterIpAddress.SetBinding(Label.TextProperty, bindMasterIPAddress);

            infoGrid.Children.Add(labelMasterIpAddress);

            // Only the border needs an explicit row set here; the other children were given their
            // rows when they were created.
            Grid.SetRow(borderBoxView, 0);
            masterSubGrid.Children.Add(borderBoxView);
            masterSubGrid.Children.Add(tileLabel);
            masterSubGrid.Children.Add(blinkBoxOff);
            masterSubGrid.Children.Add(blinkBoxOn);
            masterSubGrid.Children.Add(infoGrid);

            menuframeElement.Content = masterSubGrid;

            // A tap on the header frame runs NavigateToMasterParamterPageCommand from the binding
            // context. The blink images inside have their own tap recognizers.
            TapGestureRecognizer updateNameGestureRecognizer = new TapGestureRecognizer();
            updateNameGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateToMasterParamterPageCommand");
            menuframeElement.GestureRecognizers.Add(updateNameGestureRecognizer);

            Grid.SetRow(menuframeElement, 0);

            gridContainer.Children.Add(menuframeElement);
        }

        /// <summary>
        /// Applies a vertical gradient, from TileStart at 10% of the height to TileEnd at the
        /// bottom. The points (0,0) and (0,1) are relative coordinates, running top to bottom. The
        /// header and every tile use this method.
        /// </summary>
        private void AddGradient(View farmeElement)
        {
            var gradientStops = new GradientStopCollection();
            gradientStops.Add(new GradientStop((Color)Application.Current.Resources["TileStart"], 0.1f));
            gradientStops.Add(new GradientStop((Color)Application.Current.Resources["TileEnd"], 1.0f));

            farmeElement.Background = new LinearGradientBrush
            {
                GradientStops = gradientStops,
                StartPoint = new Xamarin.Forms.Point(0, 0),
                EndPoint = new Xamarin.Forms.Point(0, 1)
            };
        }

        /// <summary>
        /// Method to Handle property changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BindingModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Rebuilds only when the whole PortList or BindingModel is reported as changed;
            // changes to individual port values reach the tiles through their bindings. GenerateUi
            // creates just the header and an empty tile row, so the tiles come back only when
            // GenerateTiles runs again.
            if (e.PropertyName == "PortList" || e.PropertyName == "BindingModel")
                GenerateUi();
        }

        /// <summary>
        /// OnBackButtonPressed
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Closes the shared port-change popup before the default back handling, and returns
            // the base result so normal back navigation is unchanged.
            PortChangeEventPopup.GetInstance().Close();
            return base.OnBackButtonPressed();
        }
        #endregion
    }
}
