/*
 * Draws a sensor output's switch points (AEP, ASP) and a cosine-shaped curve on a SkiaSharp
 * canvas, scaled from values on the page model's OutputConfigPageModel, and routes most ways off
 * the page through a confirm dialog when configuration steps hold unsaved changes. The constructor
 * sets the binding context and publishes two static delegates. OnAppearing later copies that
 * context into ViewModel, builds the slide menu, subscribes to menu and process-value events and
 * triggers the first paint. The paint handler stores AEPValue, ASPValue, Widthofbar and
 * HeightForEachValue in fields, and GetCosinePoints reads them, so it must run after the handler
 * has set them. Exits reset the shared ParameterConfigurationSingleton through DeInit, and several
 * of them also unsubscribe the process-value handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.POC_Area.PageModels;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using DrateMex.Classes.ProcessValueProvider;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Controls.HamburgerSlideMenu;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DrateMex.Pages;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using UIComponent.Shared.Models;
using UIComponent;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TCCParameterizationPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// Compared with Ou2Value; on a match the AEP/ASP lines are not drawn and both labels read
        /// "OFF".
        /// </summary>
        private const string OUT2OffValue = "16";
        /// <summary>
        /// Static, so the most recently constructed page owns it; the constructor points it at
        /// StartReadingProcessValues.
        /// </summary>
        public static ParameterizationBasePageModel.StartReadingParameterValuesDelegate ReadParameterValues;

        /// <summary>
        /// Static like ReadParameterValues; the constructor points it at UpdateUIAfterWrite so a
        /// finished write can redraw the graph and labels.
        /// </summary>
        public static TCCParameterizationPageModel.UpdateUIAfterWriteDelegate UpdateUIAfterWriteDelegate;

        TCCParameterizationPageModel _viewModel;

        /// <summary>
        /// ID of the configuration step that HasUserMadeAnyChanges ignores, so edits in that step
        /// never trigger the confirm dialog.
        /// </summary>
        private const string SIMULATION_STEP_ID = "4";
        /// <summary>
        /// AEPValue, ASPValue and Widthofbar are written by the paint handler and read by
        /// GetCosinePoints; if parsing fails they become 0.
        /// </summary>
        private float AEPValue;
        private float ASPValue;
        float Widthofbar;
        private float CCLValue;

        /// <summary>
        /// Positions in the process-value list: entry 0 is charted as the value, entry 1 as the
        /// reference temperature.
        /// </summary>
        private const int TEMP_INDEX = 0;
        private const int REF_TEMP_INDEX = 1;

        /// <summary>
        /// Pixels per unit on the vertical axis, recomputed on every paint.
        /// </summary>
        private float _heightForEachValue;
        public float HeightForEachValue
        {
            get
            {
                return _heightForEachValue;
            }
            set
            {
                // Skips the change notification when the scale has not changed, so repeated paints
                // at the same size raise no event.
                if (_heightForEachValue == value)
                {
                    return;
                }

                _heightForEachValue = value;
                OnPropertyChanged("HeightForEachValue");
            }
        }


        public TCCParameterizationPage()
        {
            // ViewModel stays null here; only OnAppearing copies BindingContext into it.
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            BindingContext = new TCCParameterizationPageModel();
            ReadParameterValues = StartReadingProcessValues;
            UpdateUIAfterWriteDelegate = UpdateUIAfterWrite;
        }

        /// <summary>
        /// Runs through UpdateUIAfterWriteDelegate: repaints the graph and refreshes the AEP/ASP
        /// text spans from the page model.
        /// </summary>
        private void UpdateUIAfterWrite()
        {
            sKCanvasViewGraph.InvalidateSurface();
            HandleOUTOff();
        }

        TCCParameterizationPageModel ViewModel
        {
            get { return _viewModel; }

            set
            {
                // Equal values are ignored so no redundant PropertyChanged is raised.
                if (object.Equals(_viewModel, value))
                    return;

                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// Maps a value v to the y position (AEPHighValue - v) * HeightForEachValue, so
        /// AEPHighValue sits at the top. Example: AEPHighValue 100, ASPLowValue -50 gives a range
        /// of 150; a canvas 320 px high gives Height 300 and 2 px per unit, so a value of 40 lands
        /// at y = 120.
        /// </summary>
        private void sKCanvasViewGraph_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            ConfigureTCCPageModel ocpm = (BindingContext as TCCParameterizationPageModel).OutputConfigPageModel;
            if (ocpm != null)
            {
                float AEPhigh = (float)ocpm.AEPHighValue;
                float UIRange = (AEPhigh + Math.Abs((float)ocpm.ASPLowValue));
                // float.Parse throws on a CCLValue that cannot be parsed, unlike the TryParse
                // calls below, which leave 0 on failure. CCLValue1 is the offset above CCLLowValue
                // and later sets the width of the grey band.
                float CCLValue1 = float.Parse(ocpm.CCLValue) - (float)ocpm.CCLLowValue;
                float.TryParse(ocpm?.AEPTemprature, out AEPValue);
                float.TryParse(ocpm?.ASPTemprature, out ASPValue);
                float.TryParse(ocpm?.CCLValue, out CCLValue);

                var info = args.Info;
                SKCanvas canvas = args.Surface.Canvas;

                // A 50 px left margin holds the axis labels; the horizontal extent of the plot
                // runs from x = 50 to Width - 50.
                Widthofbar = info.Width - 50;
                // 20 px are kept free below the x-axis.
                var Height = info.Height - 20;
                HeightForEachValue = Height / UIRange;

                canvas.Clear();

                SKPaint axeres = new SKPaint();
                axeres.Color = DrateMex.Classes.Util.GetColor("DefaultTextColor").ToSKColor();
                axeres.Style = SKPaintStyle.Stroke;
                axeres.StrokeWidth = 5;

                SKPaint linepaint = new SKPaint();
                linepaint.Style = SKPaintStyle.Stroke;
                linepaint.Color = DrateMex.Classes.Util.GetColor("GraphScaleValuesTextColor").ToSKColor();
                linepaint.StrokeWidth = 1;

                SKPaint textpaint = new SKPaint();
                textpaint.Style = SKPaintStyle.Fill;
                textpaint.Color = DrateMex.Classes.Util.GetColor("GraphScaleValuesTextColor").ToSKColor();
                textpaint.TextSize = 25;
                textpaint.StrokeWidth = 1;

                // Both axes start at the bottom-left corner (50, Height): one runs up to the top,
                // the other runs right to Widthofbar.
                SKPoint Start = new SKPoint(50, Height);
                SKPath path = new SKPath();
                path.MoveTo(Start);
                path.LineTo(50, 0);
                canvas.DrawPath(path, axeres);

                SKPath path1 = new SKPath();
                path1.MoveTo(Start);
                path1.LineTo(Widthofbar, Height);
                canvas.DrawPath(path1, axeres);


                // Dashed stroke of 5 px on and 5 px off, with a phase of 3; the same paint is then
                // reused for both threshold lines.
                linepaint.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
                linepaint.StrokeWidth = 3;
                linepaint.Color = DrateMex.Classes.Util.GetColor("DefaultTextColor").ToSKColor();
                textpaint.Color = DrateMex.Classes.Util.GetColor("DefaultTextColor").ToSKColor();
                // Threshold lines are drawn only while output 2 is not off. The AEP label is drawn
                // 20 px below its line and the ASP label sits on its line.
                if (!ViewModel.OutputConfigPageModel.Ou2Value.Equals(OUT2OffValue))
                {
                    float aepDistance = (AEPhigh - AEPValue) * HeightForEachValue;
                    canvas.DrawText("AEP", 0, aepDistance + 20, textpaint);
                    canvas.DrawLine(50, aepDistance, Widthofbar, aepDistance, linepaint);
                    float aspDistance = (AEPhigh - ASPValue) * HeightForEachValue;
                    canvas.DrawText("ASP", 0, aspDistance, textpaint);
                    canvas.DrawLine(50, aspDistance, Widthofbar, aspDistance, linepaint);
                }

                axeres.StrokeWidth = 2;
                axeres.Style = SKPaintStyle.Stroke;
                axeres.StrokeJoin = SKStrokeJoin.Round;
                axeres.IsAntialias = true;
                axeres.Color = DrateMex.Classes.Util.GetColor("DefaultTextColor").ToSKColor();
                // The curve is drawn twice from the same points: first thin and dark, then grey
                // with a stroke width of CCLValue1 * HeightForEachValue * 2 under Lighten
                // blending. Because a stroke is centred on the point, the band reaches CCLValue1
                // units on each side, e.g. 5 units at 2 px/unit gives 20 px.
                var list = GetCosinePoints(Widthofbar, Height);
                canvas.DrawPoints(SKPointMode.Points, list.ToArray(), axeres);

                axeres.StrokeWidth = CCLValue1 * HeightForEachValue * 2;
                axeres.Color = Xamarin.Forms.Color.FromHex("#848484").ToSKColor();
                axeres.BlendMode = SKBlendMode.Lighten;
                canvas.DrawPoints(SKPointMode.Points, list.ToArray(), axeres);
                // Paints, the path effect and the paths are created on every paint, so all of them
                // are disposed here before the handler returns.
                linepaint.PathEffect.Dispose();
                axeres.Dispose();
                linepaint.Dispose();
                textpaint.Dispose();
                path.Dispose();
                path1.Dispose();
            }

        }

        /// <summary>
        /// Samples one cosine period across the plot at 1 px steps. With M = Widthofbar / 2 - 25
        /// and period 2M, x runs from -M to M, so cos goes -1, 1, -1. The y value equals the AEP
        /// line at the centre and lies |ASP - AEP| * HeightForEachValue lower at both ends, which
        /// is the ASP line when ASP is below AEP. Example: Widthofbar 550 gives M = 250 and 501
        /// points from screen x 50 to 550.
        /// </summary>
        List<SKPoint> GetCosinePoints(float width, float height)
        {
            float AEPhigh = (float)(BindingContext as TCCParameterizationPageModel).OutputConfigPageModel.AEPHighValue;
            float widthOfGraph = (Widthofbar) / 2 - 25;
            float MiddlewidthOfGraph = (Widthofbar) / 2 - 25;
            // Half of the vertical distance between AEP and ASP in pixels, i.e. the cosine
            // amplitude; it is always non-negative whichever value is larger.
            float aspEndAxis = ASPValue > AEPValue ? ((ASPValue - AEPValue) * HeightForEachValue) / 2 : ((AEPValue - ASPValue) * HeightForEachValue) / 2;

            var Widthofperiod = MiddlewidthOfGraph + widthOfGraph;
            var AEPNEW = (AEPhigh - AEPValue) * HeightForEachValue;
            // Shifts x from -M..M to 50..50+2M, which equals 50..Widthofbar.
            var widthOffset = MiddlewidthOfGraph + 50;

            List<SKPoint> points = new List<SKPoint>();
            for (float x = -MiddlewidthOfGraph; x <= widthOfGraph; x++)
            {
                var y = Math.Cos((2 * x) * Math.PI / Widthofperiod) * -aspEndAxis + aspEndAxis + AEPNEW;
                points.Add(new SKPoint(x + widthOffset, (float)y));
            }



            return points;
        }

        /// <summary>
        /// Fills the spans from the page model first, then overwrites them with "OFF" and empty
        /// units when output 2 is off.
        /// </summary>
        private void HandleOUTOff()
        {
            ASPTempSpan.Text = ViewModel.OutputConfigPageModel.ASPTemprature;
            ASPUnitSpan.Text = ViewModel.OutputConfigPageModel.DisplayUnit;

            AEPTempSpan.Text = ViewModel.OutputConfigPageModel.AEPTemprature;
            AEPUnitSpan.Text = ViewModel.OutputConfigPageModel.DisplayUnit;

            if (ViewModel.OutputConfigPageModel.Ou2Value.Equals(OUT2OffValue))
            {
                ASPTempSpan.Text = "OFF";
                ASPUnitSpan.Text = "";

                AEPTempSpan.Text = "OFF";
                AEPUnitSpan.Text = "";
            }
        }



        /// <summary>
        /// Runs through the static ReadParameterValues delegate; it waits one second before
        /// starting the read. Being async void, callers cannot await it and exceptions are not
        /// returned to them.
        /// </summary>
        private async void StartReadingProcessValues()
        {
            await Task.Delay(1000);
            Console.WriteLine("POPPED THIS PAGE");

            ViewModel.StartReadingParameterValues();
        }

        protected override void OnAppearing()
        {
            // Only on the first appearance: caches the view model and replaces the static
            // TCCBindingModels list with an empty one.
            if (ViewModel == null)
            {
                ViewModel = BindingContext as TCCParameterizationPageModel;
                ParameterizationBasePageModel.TCCBindingModels = new List<ConfigureTCCPageModel>();
            }

            // The menu is rebuilt on every appearance; the two menu handlers added below are
            // removed in OnDisappearing, keeping subscriptions paired.
            SlideMenu = ViewModel.GetMenu("tcc_231", 2);
            ViewModel.IRightSideMasterDetailPage = this;
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            ViewModel.HamburgerSlideMenu.SetSelectedSubMenu(0, DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtParameterization);
            ViewModel.CreateBindingModelForPages();
            sKCanvasViewGraph.InvalidateSurface();
            HandleOUTOff();
            // Removing the handler before adding it keeps repeated appearances from registering it
            // twice on the singleton.
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
            // Reads the second-to-last entry of the navigation stack, so at least two pages must
            // be on it.
            CheckIsComingFromSilmulation();
            try
            {
                // Notifies subscribers with this page as the sender; a failure is only logged.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        protected override void OnDisappearing()
        {
            ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped -= OnSubMenuTappedEvent;
        }

        #region Slide Menu Events

        private void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // The tapped entry's Value is the page index passed on to OnPageSelected.
            HamburgerEventArgs<KeyValuePair<string, int>> hamburgerEventArgs = e as HamburgerEventArgs<KeyValuePair<string, int>>;
            OnPageSelected(hamburgerEventArgs.EventValue.Value);
        }

        /// <summary>
        /// Closes the menu, if it is visible.
        /// </summary>
        private void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        /// <summary>
        /// called when hamburger button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!SlideMenu.IsShown)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }

        #endregion

        #region Back Button Events

        /// <summary>
        /// custom back for android
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            NavigateBack();
            return true;
        }

        /// <summary>
        /// this is custom back button for ios
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            NavigateBack();
        }

        private void CheckIsComingFromSilmulation()
        {
            // Looks at the page below this one; if its ClassId is "Simulation", the view model
            // removes the TCCSimulationPageModel page from navigation.
            var lastPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            if (lastPage != null)
            {
                if (!string.IsNullOrEmpty(lastPage.ClassId))
                {
                    if (lastPage.ClassId.Equals("Simulation"))
                    {
                        ViewModel.CoreMethods.RemoveFromNavigation<TCCSimulationPageModel>(true);
                    }
                }
            }
        }

        /// <summary>
        /// Navigates to the previous page
        /// </summary>
        public void NavigateBack()
        {
            // With pending changes the dialog decides whether to leave; otherwise the page resets
            // the configuration and pops at once.
            if (HasUserMadeAnyChanges())
            {
                //show the popup
                ShowClearDialog();
            }
            else
            {
                PopThisPage();
            }
        }

        /// <summary>
        /// checks whether user has set any values in parameterization page
        /// </summary>
        /// <returns></returns>
        private bool HasUserMadeAnyChanges()
        {
            // True when any configuration step other than SIMULATION_STEP_ID has
            // ContainsDirtyChange set.
            var result = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.FirstOrDefault(x => x.ContainsDirtyChange && !x.ID.Equals(SIMULATION_STEP_ID));
            if (result != null)
            {
                if (result.ContainsDirtyChange)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each ShowClearDialog* method follows the same pattern: build the dialog object, attach a
        /// handler, push the popup. The handler detaches itself on close and acts only when
        /// PosResult is true.
        /// </summary>
        private async void ShowClearDialog()
        {
            var resObj = GetDialogObject(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgGoBackToCockpit);
            resObj.PopupPageClosed += ReadPopupPageClosed;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(resObj), true);
        }

        private async void ShowClearDialogWhileGoingToMasterOverViewScreen()
        {
            var resObj = GetDialogObject(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgGoBackToMaster);
            resObj.PopupPageClosed += GoBackMasterOverviewPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(resObj), true);
        }

        private async void ShowClearDialogOnBluetoothDisconnection()
        {
            var resObj = GetDialogObject(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgGoBackToConnection);
            resObj.PopupPageClosed += GoBackToBluetoothConnectionPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(resObj), true);
        }

        private async void ShowClearDialogOnSimulationClick()
        {
            var resObj = GetDialogObject(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgGoBackSimulation);
            resObj.PopupPageClosed += GoToSimulationPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(resObj), true);
        }

        /// <summary>
        /// Runs once per dialog because it unsubscribes first; Cancel leaves the page unchanged.
        /// </summary>
        public void GoToSimulationPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToSimulationPage;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            NavToSimulation();
        }

        /// <summary>
        /// Resets the shared configuration before the view model opens the simulation page.
        /// </summary>
        private void NavToSimulation()
        {
            DeInit();
            ViewModel.OnSimulationSelected();
        }

        public void GoBackToBluetoothConnectionPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackToBluetoothConnectionPage;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.NavigateToBTAdapterScreen();
        }

        /// <summary>
        /// On confirm, resets the configuration and drops the process-value subscription before
        /// returning to the master overview.
        /// </summary>
        public void GoBackMasterOverviewPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackMasterOverviewPage;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            ViewModel.NavigateBackToMasterOverview();
        }

        /// <summary>
        /// Every confirm dialog shares this caption and OK/Cancel buttons; only the title differs.
        /// </summary>
        private zennetraDialogObject GetDialogObject(string title)
        {
            return new zennetraDialogObject
            {
                Title = title,
                Caption = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgGoBackMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = true,
                PosButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgOK,
                NegButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel,
            };
        }

        /// <summary>
        /// On confirm, returns to the simulation page through NavToSimulation when that page is
        /// directly below this one; otherwise pops this page.
        /// </summary>
        private void ReadPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ReadPopupPageClosed;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }

            var lastPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            if (lastPage != null)
            {
                if (!string.IsNullOrEmpty(lastPage.ClassId))
                {
                    if (lastPage.ClassId.Equals("Simulation"))
                    {
                        NavToSimulation();
                        return;
                    }
                }
            }

            PopThisPage();
        }

        /// <summary>
        /// Order matters: the configuration is reset and the process-value handler removed before
        /// the pop, so no further samples reach this page.
        /// </summary>
        private async void PopThisPage()
        {
            DeInit();
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Called before most exits. Help, recording-settings and recorded-data navigation do not
        /// call it and leave the singleton as it is.
        /// </summary>
        private void DeInit()
        {
            ParameterConfigurationSingleton.GetInstance().ResetValues();
        }
        #endregion

        #region IRigh SideMasterDetailPage

        /// <summary>
        /// close the drawer menu
        /// </summary>
        public void CloseDrawerMenu()
        {
            HideMenu();
        }


        /// <summary>
        /// on selecting master overview
        /// </summary>
        public void OnMasterOverviewScreenSelected()
        {
            if (HasUserMadeAnyChanges())
            {
                //show popup
                ShowClearDialogWhileGoingToMasterOverViewScreen();
            }
            else
            {
                DeInit();
                ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
                ViewModel.NavigateBackToMasterOverview();
            }
        }

        /// <summary>
        /// on page selected from the menu
        /// </summary>
        /// <param name="selectedPageIndex"></param>
        public void OnPageSelected(int selectedPageIndex)
        {
            // Index 0 is this page (OnAppearing selects sub-menu 0), so only higher indices
            // navigate, and they do so without the unsaved-change check.
            CloseDrawerMenu();
            if (selectedPageIndex > 0)
            {
                DrateMex.Controls.HamburgerSlideMenu.HamburgerSlideMenu.UpdateSelectedMenuDelegate(selectedPageIndex, DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtParameterization);
                Console.WriteLine("User has selected the parameter configuration screens, so navigate to configuration page.");
                ViewModel.NavigateToParameterizationOverviewScreen();
            }
        }

        /// <summary>
        /// on selection of parameterization page
        /// </summary>
        public void OnParameterizationScreenSelected()
        {
            CloseDrawerMenu();
        }

        /// <summary>
        /// on selecting cockpit
        /// </summary>
        public void OnCockpitScreenSelected()
        {
            // Unsubscribes before NavigateBack, and does so even when the confirm dialog is then
            // cancelled.
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            NavigateBack();
        }

        /// <summary>
        /// on selecting help
        /// </summary>
        public void NavigateToHelpScreen()
        {
            CloseDrawerMenu();
            ViewModel.NavigateToHelpScreen();
        }

        /// <summary>
        /// on selecting bluetooth
        /// </summary>
        public void NavigateAdapterList()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnBluetoothDisconnection();
            }
            else
            {
                DeInit();
                ViewModel.NavigateToBTAdapterScreen();
            }
        }

        /// <summary>
        /// starts reading values from devie
        /// </summary>
        public void OnReadFromDeviceClicked()
        {
            ViewModel.StartReadingParameterValues();
        }

        /// <summary>
        /// all parameter values are written in device
        /// then read all values from device 
        /// </summary>
        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {
            // Returns immediately: the delay and the read run on a thread-pool task, so
            // StartReadingParameterValues is called off the UI thread.
            Task.Run(async () =>
            {
                await Task.Delay(delayDuration);
                ViewModel.StartReadingParameterValues();
            });
        }

        /// <summary>
        /// on click of device Info menu
        /// </summary>
        public void OnDeviceInfoClicked()
        {
            //show popup
            if (HasUserMadeAnyChanges())
            {
                //show popup
                ShowClearDialogOnDeviceInfoClick();
            }
            else
            {
                // Without pending changes the info screen opens without calling DeInit; the
                // confirmed path in GoToDevicePage does call it.
                ViewModel.OnInfoButtonClicked();
            }
        }

        private async void ShowClearDialogOnDeviceInfoClick()
        {
            var resObj = GetDialogObject(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgGoBackToDeviceInfo);
            resObj.PopupPageClosed += GoToDevicePage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(resObj), true);
        }

        public void GoToDevicePage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToDevicePage;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.OnInfoButtonClicked();
        }

        /// <summary>
        /// Confirmed or unchanged, both paths reset the configuration before the view model opens
        /// the simulation page.
        /// </summary>
        public void OnSimulationScreenSelected()
        {
            if (HasUserMadeAnyChanges())
            {
                //show popup
                ShowClearDialogOnSimulationClick();
            }
            else
            {
                DeInit();
                ViewModel.OnSimulationSelected();
            }
        }




        #endregion

        /// <summary>
        /// Takes entries 0 and 1 of PDList, converts them to the current unit, turns them into
        /// strings and parses them back to floats, then adds a sample to the cockpit chart. Any
        /// failure, such as a short list, a null Value or a parse error, is logged and that sample
        /// is dropped.
        /// </summary>
        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            try
            {
                if (eventArgs != null)
                {
                    List<DeviceProcessValueDto> list = (eventArgs as ProcessValueEventArgs).PDList;

                    var value = BasePageModel.ConvertValueAsPerUnit(list[TEMP_INDEX].Value.Value).ToString();
                    var temp = BasePageModel.ConvertValueAsPerUnit(list[REF_TEMP_INDEX].Value.Value).ToString();

                    TCCCockpitProcessValuePage.AddNewChartData(new LineChartData(60, float.Parse(value), float.Parse(temp)), false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Neither this path nor the confirmed path in GoToRecordingSettings calls DeInit.
        /// </summary>
        public void NavigateToRecordingSettings()
        {
            if (HasUserMadeAnyChanges())
            {
                //show popup
                ShowClearDialogOnRecordingSettings();
            }
            else
            {
                ViewModel.NavigateToRecordingSettings();
            }
        }

        /// <summary>
        /// As with recording settings, the configuration is not reset on either path.
        /// </summary>
        public void NavigateToRecordedData()
        {
            if (HasUserMadeAnyChanges())
            {
                //show popup
                ShowClearDialogOnRecordedData();
            }
            else
            {
                ViewModel.NavigateToRecordingData();
            }
        }

        private async void ShowClearDialogOnRecordingSettings()
        {
            var resObj = GetDialogObject(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgGoToRecordingSetting);
            resObj.PopupPageClosed += GoToRecordingSettings;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(resObj), true);
        }

        /// <summary>
        /// Proceeds only on OK; the handler detaches itself first so a reused dialog object cannot
        /// fire it twice.
        /// </summary>
        public void GoToRecordingSettings(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordingSettings;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            ViewModel.NavigateToRecordingSettings();
        }

        private async void ShowClearDialogOnRecordedData()
        {
            var resObj = GetDialogObject(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgGoToRecordedData);
            resObj.PopupPageClosed += GoToRecordeddata;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(resObj), true);
        }

        /// <summary>
        /// Same one-shot, OK-only pattern as GoToRecordingSettings, opening the recorded-data
        /// screen.
        /// </summary>
        public void GoToRecordeddata(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordeddata;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            ViewModel.NavigateToRecordingData();
        }
    }
}
