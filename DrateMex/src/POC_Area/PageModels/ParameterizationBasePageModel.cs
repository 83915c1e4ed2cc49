/*
 * Base page model for the parameterization screens. It tracks the current page position and an
 * offset that is added to page indices before they go to the host page, the hamburger menu and the
 * title hooks. It also handles the drawer's read, write and disconnect actions with confirmation
 * popups. For device reads and writes it passes itself to ProcessValuesReaderWriter. Its Started,
 * Finished, OnProgressUpdated and OnErrorOcurred methods show the progress dialogs, toasts and
 * alerts for those operations. State is shared through static members and
 * ConfigureSSCPage._ChartData, so UpdateValueInMainModel runs before page changes, reads and
 * writes to copy chart edits into BindingModels first.
 */
using System;
using System.Threading.Tasks;
using DrateMex.Controls;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Classes;
using DrateMex.POC_Area.Pages;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DrateMex.Pages;
using System.Collections.Generic;
using System.Linq;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using DrateMex.Models;
using DrateMex.Resources.Localization;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using System.Reactive.Linq;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System.Reactive.Disposables;
using Plugin.CrossLogger;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using Plugin.Permissions;
using DrateMex.PageModels.Common;


namespace DrateMex.POC_Area.PageModels
{
    public class ParameterizationBasePageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        #region Members

        /// <summary>
        /// Host page that receives selection, drawer and navigation calls. Most methods dereference
        /// it without a null check, so it must be assigned before any page selection, drawer or
        /// disconnect action.
        /// </summary>
        private POC_Area.Pages.IRightSideMasterDetailPage _iRightSideMasterDetailPage;
        /// <summary>
        /// Backing field for OFFEST_FOR_OVERVIEW_SCREEN; it starts at 0 until a setter or
        /// ViewIsDisappearing changes it.
        /// </summary>
        private int offset;
        private int _currentPagePosition;
        /// <summary>
        /// Configuration step ID that HasUserMadeAnyChanges ignores when looking for unsaved
        /// changes.
        /// </summary>
        private const string SIMULATION_STEP_ID = "4";

        #endregion

        #region Private Delegates

        public delegate void StartReadingParameterValuesDelegate();

        #endregion

        #region Methods

        public ParameterizationBasePageModel()
        {     
           
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // While the port-change popup is showing, the base appearing logic is skipped
            // entirely.
            if (PortChangeListener.IsPortChangePopUpShowed) return;

            base.ViewIsAppearing(sender, e);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Resets the offset to 1 whenever the view disappears, so later indices sent to the
            // host and menu are shifted by one.
            OFFEST_FOR_OVERVIEW_SCREEN = 1;

            base.ViewIsDisappearing(sender, e);
        }
        #endregion

        #region private Data
        private string pageTitle;
        private string stepCounterText;

        /// <summary>
        /// Setting this raises PageTitle as well, so the public setter's own notification makes
        /// PageTitle change twice per assignment.
        /// </summary>
        private string _pageTitle
        {
            get { return pageTitle; }
            set
            {
                // Ordinal comparison ensures an identical title causes no notifications.
                if (string.Equals(pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                pageTitle = value;
                RaisePropertyChanged("PageTitle");
                RaisePropertyChanged("_pageTitle");
            }
        }

        /// <summary>
        /// Mirrors _pageTitle: it raises StepCounterText together with its own name.
        /// </summary>
        private string _stepCounterText
        {
            get { return stepCounterText; }
            set
            {
                if (string.Equals(stepCounterText, value, StringComparison.Ordinal))
                {
                    return;
                }
                stepCounterText = value;
                RaisePropertyChanged("StepCounterText");
                RaisePropertyChanged("_stepCounterText");
            }
        }
        #endregion

        #region Public Data
        public string StepCounterText
        {
            get
            {
                return _stepCounterText;
            }
            set
            {
                // Compares through the getter, which reads the same backing field as
                // _stepCounterText.
                if (string.Equals(StepCounterText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _stepCounterText = value;
                base.RaisePropertyChanged("StepCounterText");
            }
        }
        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                if (string.Equals(PageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _pageTitle = value;
                base.RaisePropertyChanged("PageTitle");
            }
        }
        /// <summary>
        /// Zero-based position of the visible parameterization page; it is set only through
        /// OnPageSelected in this class.
        /// </summary>
        public int Position
        {
            get => _currentPagePosition;
            set
            {
                if (_currentPagePosition == value) return;
                _currentPagePosition = value;

                RaisePropertyChanged("Position");

            }
        }

        #endregion

        #region Command
        /// <summary>
        /// A new Command is built on every get, which is why the setters below raise
        /// SelectedPageCommand so that bindings fetch a fresh instance.
        /// </summary>
        public Command<int> SelectedPageCommand => new Command<int>(OnIndicatorPageSelected);
        #endregion

        #region Public Methods

        public POC_Area.Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get { return _iRightSideMasterDetailPage; }
            set
            {
                if (Equals(_iRightSideMasterDetailPage, value))
                {
                    return;
                }
                _iRightSideMasterDetailPage = value;
                RaisePropertyChanged(nameof(SelectedPageCommand));
                RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
            }
        }

        public int OFFEST_FOR_OVERVIEW_SCREEN
        {
            get { return offset; }
            set
            {
                if (offset == value) return;
                offset = value;
                RaisePropertyChanged(nameof(SelectedPageCommand));
                RaisePropertyChanged(nameof(OFFEST_FOR_OVERVIEW_SCREEN));
            }
        }

        /// <summary>
        /// Static lists are shared by every instance. UpdateValueInMainModel writes
        /// BindingModels[1] to [3], so the list needs at least four entries.
        /// </summary>
        public static List<ConfigureSSCPageModel> BindingModels { get; set; }
        public static List<ConfigureTCCPageModel> TCCBindingModels { get; set; }
        public static List<ProcessParameterModel> ProcessValueForParameterModel { get; set; }

        /// <summary>
        /// When this is null, finished-read results are only used to hide the progress dialog and
        /// go no further.
        /// </summary>
        protected static IUICallBack UICallBack { get; set; }

        /// <summary>
        /// The indicator reports a local index, but the host gets it shifted by the offset. For
        /// example, index 2 with offset 1 selects host page 3.
        /// </summary>
        private void OnIndicatorPageSelected(int index)
        {
            OnPageSelected(index);
            IRightSideMasterDetailPage.OnPageSelected(index + OFFEST_FOR_OVERVIEW_SCREEN);
        }

        /// <summary>
        /// Chart edits are saved before Position changes, so values from the page being left are
        /// not lost.
        /// </summary>
        public void OnPageSelected(int currentPosition)
        {
            UpdateValueInMainModel();
            Position = currentPosition;

            HamburgerSlideMenu.UpdateSelectedMenuDelegate.Invoke(currentPosition + OFFEST_FOR_OVERVIEW_SCREEN, cmnLocalization.pvrResource.TxtParameterization);
            // Title and counter are computed from the offset-shifted index, the same value sent to
            // the menu.
            OnParameterizationScreenSelected(currentPosition + OFFEST_FOR_OVERVIEW_SCREEN);
        }

        /// <summary>
        /// Default is an empty title; derived page models override this per screen.
        /// </summary>
        protected virtual string GetPageTitle(int currentPosition)
        {
            return "";
        }

        /// <summary>
        /// Default is an empty step counter; derived page models override this per screen.
        /// </summary>
        protected virtual string GetStepCounterText(int currentPosition)
        {
            return "";
        }

        protected override void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            // The `as` cast yields null for any other EventArgs type, and reading EventValue then
            // throws. Icon names other than the two below are ignored.
            string text = (eventArgs as HamburgerEventArgs<string>).EventValue;

            if (text == "read_from_device.png")
            {
                OnReadFromDeviceClicked();
            }
            else if (text == "write_from_device.png")
            {
                OnWriteToDeviceClicked();
            }
        }
        #endregion

        protected override void OnDisconnectButtonTappedEvent(object sender, EventArgs eventArgs)
        {
            OnDisconnectClicked();
        }
        #region Private methods   

        private void OnParameterizationLabelSelected()
        {
            IRightSideMasterDetailPage.OnParameterizationScreenSelected();
        }

        private void OnWriteToDeviceClicked()
        {
            // Copies the latest chart values into BindingModels before the write starts, so they
            // are included.
            UpdateValueInMainModel();
            CloseDrawerMenu();

            // This instance is passed so the writer can report progress, completion and errors
            // back to it.
            ProcessValuesReaderWriter.Instance.WriteParameterValues(this);
        }

        /// <summary>
        /// Pops only the top popup, and only when the popup stack is not empty.
        /// </summary>
        private async void OnCancleButtonClicked(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }

        /// <summary>
        /// Pops the top popup, optionally shows a success or failure toast, then informs the host.
        /// Being async void, callers return before these steps finish.
        /// </summary>
        private async void CancelPopup(bool showSuccessPopup, bool isSuccess)
        {

            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }

            if (showSuccessPopup)
            {
                // Success toast is built first and replaced when isSuccess is false.
                zennetraPopupToastPage p = new zennetraPopupToastPage(cmnLocalization.pvrResource.DlgWriteToDeviceSuccess,ToastPopupIcon.Ok);
                if (!isSuccess)
                {
                    p = new zennetraPopupToastPage(cmnLocalization.pvrResource.DlgWriteToDeviceFailure,ToastPopupIcon.Error);
                }
                await PopupNavigation.Instance.PushAsync(p);
            }

            // Called whether or not a toast was shown; the argument is passed through unchanged.
            IRightSideMasterDetailPage.FinishedWritingParameterValuesOnDevice(2100);

        }

        /// <summary>
        /// True when any configuration step other than SIMULATION_STEP_ID has a dirty change.
        /// </summary>
        private bool HasUserMadeAnyChanges()
        {
            var steps = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.FirstOrDefault(x => x.ContainsDirtyChange && x.ID != SIMULATION_STEP_ID);
            
            if (steps != null )
                return true;
            
            return false;
        }
        
        /// <summary>
        /// Closes the drawer and asks for confirmation; the caption warns about unsaved changes
        /// when HasUserMadeAnyChanges is true.
        /// </summary>
        private async void OnDisconnectClicked()
        {
            /// Close Drawer Menu
            IRightSideMasterDetailPage.CloseDrawerMenu();

            /// Show Disconnect Confimation
            zennetraDialogObject diago = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = HasUserMadeAnyChanges() ? cmnLocalization.pvrResource.DlgDisconnectMessageUnsaved : cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            // The handler removes itself on close, so each dialog triggers at most one handling.
            diago.PopupPageClosed += DisconnectPopupPageClosed;

            /// Show Popup Dialog
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(diago), true).ConfigureAwait(true);
        }

        /// <summary>
        /// Only a positive result navigates to the adapter list; cancel leaves the page as it is.
        /// </summary>
        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;

            if (!(sender as zennetraDialogObject).PosResult) return;

            IRightSideMasterDetailPage.NavigateAdapterList();
        }

        /// <summary>
        /// Unlike HasUserMadeAnyChanges, every step counts here, including the simulation step.
        /// With zero dirty steps the read starts at once; otherwise a reset confirmation is shown
        /// first.
        /// </summary>
        protected virtual async void OnReadFromDeviceClicked()
        {
            UpdateValueInMainModel();
            int count = 0;
            foreach (var step in ParameterConfigurationSingleton.GetInstance().ConfigurationSteps)
            {
                if (step.ContainsDirtyChange)
                {
                    count++;
                }
            }
            
            if (count > 0)
            {
                zennetraDialogObject diago = new zennetraDialogObject
                {
                    Title = cmnLocalization.pvrResource.DlgReadFromDeviceTitle,
                    Caption = cmnLocalization.pvrResource.DlgReadFromDeviceMessage,
                    IsCancelAvailable = true,
                    IsEntryAffordable = true,
                    PosButtonText = cmnLocalization.pvrResource.DlgReadFromDeviceReset,
                    NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
                };
                diago.PopupPageClosed += ReadPopupPageClosed;
                await PopupNavigation.Instance.PushAsync(new DialogPopupPage(diago), true).ConfigureAwait(true);
            }
            else
            {
                ReadDataFromDevice();
            }
        }

        /// <summary>
        /// Reads only after the user confirms the reset; the handler unsubscribes itself first.
        /// </summary>
        private void ReadPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ReadPopupPageClosed;

            if (!(sender as zennetraDialogObject).PosResult) return;

            ReadDataFromDevice();
        }

        /// <summary>
        /// Clearing _ChartData makes later UpdateValueInMainModel calls skip copying, so old chart
        /// angles do not overwrite values read from the device.
        /// </summary>
        protected void ReadDataFromDevice()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();

            /// Clear the Chart Snapshot from Step 4
            ConfigureSSCPage._ChartData?.Clear();

            StartReadingParameterValues();
        }

        public void StartReadingParameterValues()
        {
            // IsFor is cleared before each request; the finished callback later receives an isFor
            // value.
            ParameterValuesReaderAndWriter.Instance.IsFor = string.Empty;
            // Device and vendor IDs are sent as decimal strings, with the UI culture name or null
            // when no culture is set.
            ProcessValuesReaderWriter.Instance.GetParameterValues(DrateMex.Classes.BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal.ToString(),
                DrateMex.Classes.BTPlug.ProcessValueParser.ProcessValueParser.VendorIDInDecimal.ToString(), null, cmnLocalization.pvrResource.Culture?.Name, this);
        }

        public void CloseDrawerMenu()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        public async void OnSimulationSelected()
        {
            CloseDrawerMenu();
            // Pushes the simulation page model with this instance as its init data.
            await CoreMethods.PushPageModel<TCCSimulationPageModel>(this);
        }

        protected void OnParameterizationScreenSelected(int selectedScreenIndex)
        {
            SetUpPageTitleAndStepCounter(selectedScreenIndex);
        }
        private void SetUpPageTitleAndStepCounter(int indexOfSelectedSceen)
        {
            StepCounterText = GetStepCounterText(indexOfSelectedSceen);
            // The title uses the index minus one while the counter uses the index itself. For
            // example, position 0 with offset 1 gives counter index 1 and title index 0.
            PageTitle = GetPageTitle(indexOfSelectedSceen - 1);
        }

        public async void StartedReadingParameterValues()
        {
            // Waits one second before showing the read dialog.
            await Task.Delay(1000);
            ShowReadParametersDialog(false);
        }

        /// <summary>
        /// Nothing is awaited, so the progress dialog is shown synchronously.
        /// </summary>
        public async void StartedWritingParameterValues()
        {
            ShowWriteProgressDialog();
        }

        /// <summary>
        /// Hides the progress dialog before forwarding the read parameters to UICallBack, if it is
        /// set.
        /// </summary>
        public void FinishedReadingParameterValues(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            HideProgressDialog();
            if (UICallBack != null)
            {
                UICallBack.FinishedReadingParameters(isFor, processParameterModels);
            }
        }

        /// <summary>
        /// Clears the chart snapshot and closes the popup with a success toast.
        /// </summary>
        public void FinsihedWritingParameterValues()
        {
            /// Clear the Chart Snapshot from Step 4
            ConfigureSSCPage._ChartData?.Clear();

            CancelPopup(true, true);
        }

        public void OnProgressUpdated(int progress)
        {
            SetProgressOfProgressDialog(progress);

        }

        /// <summary>
        /// Every open popup is removed first. Error code 1 shows a toast; any other code shows an
        /// OK/Cancel alert. OK clears the chart and informs the host with 0, and Cancel subscribes
        /// to IoT events again.
        /// </summary>
        public async void OnErrorOcurred(ErrorCodes error)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }

            // With a null error, only the popups are closed.
            if (error != null)
            {
                if(error.ErrorCode == 1)
                {
                    // Popup and alert calls are posted to the UI thread.
                    Device.BeginInvokeOnMainThread( async () =>
                    {
                        await PopupNavigation.Instance.PushAsync(new zennetraPopupToastPage(cmnLocalization.pvrResource.dlgNothingToWriteError, ToastPopupIcon.Error));
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await Application.Current.MainPage.DisplayAlert
                            (cmnLocalization.pvrResource.DlgErrorHeading, cmnLocalization.pvrResource.DlgWriteError + " " + error.ErroMessage, cmnLocalization.pvrResource.CmnDlgOK, cmnLocalization.pvrResource.CmnDlgCancel))
                        {
                            /// Clear the Chart Snapshot from Step 4
                            ConfigureSSCPage._ChartData?.Clear();

                            IRightSideMasterDetailPage.FinishedWritingParameterValuesOnDevice(0);
                        }
                        else
                        {
                            /// Re-Subscribe the Topic
                            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// To record the current UI State and update to Model
        /// </summary>
        public void UpdateValueInMainModel()
        {
            // Any exception, such as a chart with fewer than three entries or null BindingModels,
            // is written to the console and swallowed, and a partial update may remain.
            try
            {
                if (ConfigureSSCPage._ChartData != null && ConfigureSSCPage._ChartData.Count > 0)
                {
                    // Chart entry i-1 maps to BindingModels[i], so entries 0 to 2 fill models 1 to
                    // 3 and model 0 is never touched.
                    for (int i = 1; i < 4; i++)
                    {
                        var pieElement = ConfigureSSCPage._ChartData[i - 1];

                        // A missing seal counts as 0 in the angle sum.
                        var sscValue = pieElement.StartAngle + pieElement.Tolerance + (pieElement.Seal != null ? pieElement.Seal.Value : 0);
                        // Wraps angles above 180 into the negative range. For example, StartAngle
                        // 170 plus tolerance 15 gives 185, which is stored as "-175.0". Formatting
                        // follows the current culture.
                        BindingModels[i].SSCValue = (sscValue > 180 ? sscValue - 360 : sscValue).ToString("0.0");
                        BindingModels[i].ToleranceValue = pieElement.Tolerance.ToString("0.0");
                        BindingModels[i].HysteresisValue = pieElement.Hysteresis.ToString("0.0");
                        BindingModels[i].SSCColor = pieElement.ColorCode;
                        // Seal is stored as an empty string when the chart element has none.
                        BindingModels[i].SealValue = pieElement.Seal != null ? pieElement.Seal.Value.ToString("0.0") : string.Empty;
                    }
                }
            }catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        #endregion

        #region Public Data and Properties

        /// <summary>
        /// Item for one parameterization screen, holding a name and a selection flag that raise
        /// change notifications.
        /// </summary>
        public class ParameterizationScreen : BasePageModel
        {
            #region Private Data
            private string _parameterizationScreenName;
            private bool _isSelected;
            #endregion
            #region Public Data
            public string ParameterizationScreenName
            {
                get => _parameterizationScreenName;
                set
                {
                    // Ordinal comparison ensures reassigning the same name raises no notification.
                    if (string.Equals(_parameterizationScreenName, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _parameterizationScreenName = value;
                    RaisePropertyChanged(nameof(ParameterizationScreenName));
                }
            }
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    // Reassigning the same value raises no notification.
                    if (_isSelected == value)
                        return;
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
            #endregion
        }
        #endregion
    }
}
