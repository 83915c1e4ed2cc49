/*
 * Page model for a simulation screen that shows a view built by the template-parameters provider
 * and keeps one device status value current by polling. When the view appears it subscribes to
 * queue responses tagged with command id 125, queues an IO-Link read with that id, and starts a
 * 5-second timer that queues the read again; when it disappears it undoes all three. Reading and
 * writing parameter values run on background tasks through the provider, which reports back
 * through the IParameterValuesReaderAndWriter methods here. Those callbacks hide the wait popup,
 * show progress dialogs, rebuild the view, or show toasts and alerts. The static
 * ShowLoaderCallback points at ShowProgress of the most recently constructed instance.
 */
using FreshMvvm;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.HamburgerSlideMenu.Models;
using DrateMex.Controls.Popup.PopupPages;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Resources.Localization.cmnLocalization;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Plugin.CrossBluetooth;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace DrateMex.PageModels.MultiAdapter
{
    public class SimulationJSONUIPageModel : Classes.BasePageModel, IParameterValuesReaderAndWriter
    {
        //==========================View Properties Region============================
        private String _pageTitle = pvrResource.TxtSimulation;

        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                // Ordinal comparison; an unchanged title returns early so no PropertyChanged is
                // raised.
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        /// <summary>
        /// Slider Menu Items Source
        /// </summary>
        private List<Controls.HamburgerSlideMenu.Models.Menu> _menuSource;

        public List<Controls.HamburgerSlideMenu.Models.Menu> MenuSource
        {
            get => _menuSource;
            set
            {
                // For a List this is reference equality, so assigning the same list again does not
                // raise PropertyChanged even if its contents changed.
                if (Equals(MenuSource, value))
                {
                    return;
                }

                _menuSource = value;
                RaisePropertyChanged(nameof(MenuSource));
            }
        }
        private View _simulationView;

        public View SimulationView
        {
            get => _simulationView;
            set
            {
                if (Equals(_simulationView, value))
                {
                    return;
                }

                _simulationView = value;
                RaisePropertyChanged(nameof(SimulationView));
            }
        }

        private HamburgerSlideMenu _slideMenu;

        public HamburgerSlideMenu SlideMenu
        {
            get => _slideMenu;
            set
            {
                if (Equals(_slideMenu, value))
                {
                    return;
                }

                _slideMenu = value;
                RaisePropertyChanged(nameof(SlideMenu));
            }
        }


        //==========================Local Declarations Region============================
        private readonly ITemplateParametersProvider _templateParametersProvider;
        /// <summary>
        /// Poll period of the status timer: 5 seconds, i.e. 5000 ms.
        /// </summary>
        private readonly double _statusTimerDurationInMilliseconds = TimeSpan.FromSeconds(5).TotalMilliseconds;

        /// <summary>
        /// Id stamped on the simulation read so the response stream can pick out its own replies
        /// from everything QueueProcessor reports.
        /// </summary>
        private const int SIMULATION_COMMAND = 125;
        private IDisposable _simulationCommandSubscription;
        private Timer _statusTimer;
        /// <summary>
        /// Set on appear and cleared on disappear; FinishedReadingParameterValues checks it so a
        /// read that ends after the page is gone does not restart polling.
        /// </summary>
        private bool _isViewVisible;

        //==========================Public Interface Region============================
        //It's used in order to prevent any race condition
        //when accessing a method that should be executed just in case the loader is visible on screen
        public static ShowLoader ShowLoaderCallback;

        public delegate void ShowLoader(bool doShow);

        /// <summary>
        /// The provider must be resolved first because the last step registers this instance with
        /// it; from then on the provider's read and write progress comes back to this object. Each
        /// new instance also overwrites the static ShowLoaderCallback.
        /// </summary>
        public SimulationJSONUIPageModel()
        {
            _templateParametersProvider = ServiceProvider.Resolve<ITemplateParametersProvider>();
            InitSlideMenuView();
            ShowLoaderCallback = ShowProgress;
            _templateParametersProvider.SetCallback(this);
        }

        /// <summary>
        /// initData is ignored; setup happens in the constructor and in ViewIsAppearing.
        /// </summary>
        public override void Init(object initData)
        {
        }

        /// <summary>
        /// Popups are shown and hidden on the main thread because callers may be on background
        /// threads, such as the provider's tasks.
        /// </summary>
        private void ShowProgress(bool doShow)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (doShow)
                {
                    await ShowWaitCursor();
                }
                else
                {
                    await HideWaitPopup();
                }
            });
        }


        private void InitSlideMenuView()
        {
            // The guard means the menu is built and the breadcrumb handler attached only once per
            // instance.
            if (SlideMenu == null)
            {
                SlideMenu = new HamburgerSlideMenu();
                // The same depth value 4 is passed both to build the menu source and to inflate
                // it.
                MenuSource = SlideMenu.GetMenuSource("tcc_231", 4);
                SlideMenu.InflateMenu(MenuSource, 4);
                SlideMenu.BreadcrumbTapped += BreadcrumbTappedEvent;
            }
        }

        private void BreadcrumbTappedEvent(object sender, EventArgs eventArgs)
        {
            zennetraBreadcrumbPopup.GetInstance(null).ShowPopUp();
        }

        private void InitSimulationView()
        {
            // Replaces the whole view with the provider's current one; called on appear and after
            // a read finishes so the view reflects the values just read.
            SimulationView = _templateParametersProvider.GetSimulationMenuView();
        }


        /// <summary>
        /// The wait cursor is shown before the write starts on the thread pool; the provider's
        /// callbacks (StartedWritingParameterValues or OnErrorOcurred) are what hide it again.
        /// </summary>
        public async void OnWriteToDeviceClicked()
        {
            await ShowWaitCursor();
            await Task.Run(() => { _templateParametersProvider.WriteParameterValues(this, false); });
        }

        /// <summary>
        /// Waits one second before popping this page model off the navigation stack.
        /// </summary>
        public async void PopViewModel()
        {
            await Task.Delay(1000);
            await CoreMethods.PopPageModel(false, true);
        }

        /// <summary>
        /// Shows the wait cursor, then runs the read on the thread pool;
        /// StartedReadingParameterValues hides the cursor again.
        /// </summary>
        public async void OnReadFromDeviceClicked()
        {
            await ShowWaitCursor();
            await Task.Run(() => { _templateParametersProvider.ReadParameterValues(this); });
        }


        /// <summary>
        /// Polling is stopped for the duration of a read so the timer does not queue simulation
        /// reads meanwhile; FinishedReadingParameterValues restarts it if the page is still
        /// visible.
        /// </summary>
        public void StartedReadingParameterValues()
        {
            DeactivateStatusTimer();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                ShowReadParametersDialog(false);
            });
            Console.WriteLine(@"Started reading parameter values");
        }


        /// <summary>
        /// Unlike reading, writing leaves the status timer running.
        /// </summary>
        public void StartedWritingParameterValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                ShowWriteProgressDialog();
            });
        }

        /// <summary>
        /// Pops the top popup (the read dialog opened in StartedReadingParameterValues), rebuilds
        /// the view from the fresh values, and restarts the timer; ActivateStatusTimer does nothing
        /// if a timer already exists.
        /// </summary>
        public void FinishedReadingParameterValues(string isFor,
            List<ProcessParameterModel> processParameterModels)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();

                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                InitSimulationView();

                if (_isViewVisible)
                {
                    ActivateStatusTimer();
                }
            });
        }

        /// <summary>
        /// A finished write always goes through CancelPopup with the success toast, which then
        /// triggers a fresh read.
        /// </summary>
        public async void FinsihedWritingParameterValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                CancelPopup(true, true);
            });
        }

        /// <summary>
        /// Sequence: close the top popup (the write progress dialog), optionally push a success or
        /// failure toast, wait 2.5 seconds, then start a read so the view shows what the device now
        /// holds.
        /// </summary>
        private async void CancelPopup(bool showSuccessPopup, bool isSuccess)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }

            if (showSuccessPopup)
            {
                var toast = new zennetraPopupToastPage(pvrResource.DlgWriteToDeviceSuccess, ToastPopupIcon.Ok);
                if (!isSuccess)
                {
                    toast = new zennetraPopupToastPage(pvrResource.DlgWriteToDeviceFailure, ToastPopupIcon.Error);
                }
                await PopupNavigation.Instance.PushAsync(toast);
            }

            await Task.Delay(2500);

            OnReadFromDeviceClicked();
        }

        /// <summary>
        /// Progress from the provider arrives off the UI thread and is marshalled before updating
        /// the dialog.
        /// </summary>
        public void OnProgressUpdated(int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetProgressOfProgressDialog(progress);
            });
        }

        /// <summary>
        /// All popups are cleared first. With a null error nothing more happens. Error code 1 shows
        /// a nothing-to-write toast. A block parameterization error shows an OK-only alert and then
        /// always re-reads. Any other error shows OK/Cancel, and DisplayAlert returns true only for
        /// OK, which re-reads.
        /// </summary>
        public async void OnErrorOcurred(ErrorCodes error)
        {
            await HideWaitPopup();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }

            if (error != null)
            {
                if (error.ErrorCode == 1)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var toast =
                            new zennetraPopupToastPage(pvrResource.dlgNothingToWriteError, ToastPopupIcon.Error);
                        await PopupNavigation.Instance.PushAsync(toast, true);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (error.IsBlockParameterizationError)
                        {
                            await Application.Current.MainPage.DisplayAlert(pvrResource.DlgErrorHeading,
                                pvrResource.DlgWriteError + " " + error.ErroMessage, pvrResource.CmnDlgOK);
                            OnReadFromDeviceClicked();
                        }
                        else
                        {
                            var shouldReadDefaultValues =
                            await Application.Current.MainPage.DisplayAlert(pvrResource.DlgErrorHeading,
                                pvrResource.DlgWriteError + " " + error.ErroMessage, pvrResource.CmnDlgOK,
                                pvrResource.CmnDlgCancel);
                            if (shouldReadDefaultValues)
                            {
                                OnReadFromDeviceClicked();
                            }
                        }

                    });
                }
            }
        }

        /// <summary>
        /// The navigation helpers pass CurrentPage so the base class can navigate from this page to
        /// the chosen target.
        /// </summary>
        public void NavigateBackToMasterOverview()
        {
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.MasterOverview);
        }

        public void NavigateBackToCockpit()
        {
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.Dashboard);
        }

        public void NavigateToHelpScreen()
        {
            CoreMethods.PushPageModel<HelpPageModel>();
        }

        public void NavigateToBTAdapterScreen()
        {
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.Scan);
        }

        //we should use it for navigating to device info view
        public async void OnDeviceInfoClicked()
        {
            // Any earlier DeviceInfoPageModel is removed from the stack before a new one is
            // pushed; the navigation methods below follow the same pattern for their targets.
            CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>(false);
            await CoreMethods.PushPageModel<DeviceInfoPageModel>("TN");

        }

        public async void NavigateToRecordingData()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>(false);
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>("true");

        }

        public async void NavigateToParameterization()
        {
            CoreMethods.RemoveFromNavigation<ParameterizationJSONUIPageModel>(false);
            await CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>();

        }

        public async void NavigateToRecordingSettings()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>(false);
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>("true");

        }

        public async void NavigateToBLOBTransferPage()
        {
            CoreMethods.RemoveFromNavigation<PageModels.MultiAdapter.Common.BLOBTransferPageModel>(false);
            await CoreMethods.PushPageModel<PageModels.MultiAdapter.Common.BLOBTransferPageModel>("true");

        }

        /// <summary>
        /// Mirrors ViewIsAppearing: clears the visibility flag, detaches the disconnect handler,
        /// ends the response subscription and stops polling.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            _isViewVisible = false;
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;

            DisposeSubscription();
            DeactivateStatusTimer();

            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// The response subscription is created before the first read is queued so its reply cannot
        /// arrive unobserved; the timer then repeats the read every 5 seconds.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            _isViewVisible = true;
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;

            InitSimulationView();
            AddResetSubscriber();
            QueueSimulationCommand();
            ActivateStatusTimer();

            base.ViewIsAppearing(sender, e);
            if (SlideMenu != null)
            {
                SlideMenu.SetSelectedMenu(pvrResource.TxtSimulation);
            }
        }

        /// <summary>
        /// Raised by the Bluetooth plugin only while this page is visible, since the handler is
        /// attached on appear and detached on disappear.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        private void AddResetSubscriber()
        {
            // Error and completion handlers are empty, so either one silently ends handling until
            // the next appear creates a new subscription.
            var sRestoreCommandResponses = Observer.Create<IoTCommandResponseEventArgs>(
                result =>
                {
                    HandleRestoreCommandResponse(result);
                },
                onerror =>
                {
                },
                () =>
                {
                });

            // Hooks QueueProcessor's event by its name string, keeps only responses with id 125,
            // and moves handling onto a new thread so the raising thread is not held by the JSON
            // handling.
            _simulationCommandSubscription = Observable
                .FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => x.EventArgs.CommandId == SIMULATION_COMMAND)
                .Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(
                    sRestoreCommandResponses);
        }

        private void DisposeSubscription()
        {
            // Only called from ViewIsDisappearing; ViewIsAppearing always assigns the subscription
            // before that can run.
            _simulationCommandSubscription.Dispose();
        }

        private void QueueSimulationCommand()
        {
            // Reads index 570, subindex 0 on the selected port; Nullable.Value throws if no port
            // is selected, so a port must be chosen before this page appears.
            var restoreCommand = new IoTCoreRequest()
                .CreateIoLinkReadCommand(App.SelectedPortNumber.Value, 570, 0);
            // Without this id the response would not pass the Where filter in AddResetSubscriber.
            restoreCommand.CommandId = SIMULATION_COMMAND;
            restoreCommand.SendCommand();
        }

        private void HandleRestoreCommandResponse(IoTCommandResponseEventArgs result)
        {
            // If Content is not a JObject, cResult and eventValue are null, which later maps to
            // status "0".
            var cResult = result.Content as Newtonsoft.Json.Linq.JObject;
            var eventValue = cResult?.Value<string>("value");

            // Only a 200 response to the simulation read is applied; anything else is ignored.
            if (result.CommandId == SIMULATION_COMMAND && result.ResponseCode == 200)
            {
                // Mapping examples: value "01" gives "1"; "00", "1" or a missing value all give
                // "0".
                try
                {
                    //we proceed received message depending on restore state
                    string currentStatus = eventValue != null && eventValue.Equals("01") ? 1.ToString() : 0.ToString();
                    // Looks up the simulation menu entry whose device parameter name is
                    // "TI_S-On_Name"; Find returns null if none matches.
                    var parameter = _templateParametersProvider.GetDeviceDto().SimulationMenu.ParameterDtos.Find(x => x.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Parameter.Equals("TI_S-On_Name"));

                    // Both the stored device value and NewValue are set to the same status, on the
                    // main thread because these objects feed the displayed view.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (parameter != null)
                        {
                            parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Value = currentStatus;
                            parameter.ReferencedDataModel.NewValue = currentStatus;
                        }
                    });



                }
                catch (Exception ex)
                {
                    // Any failure in the lookup, such as a null link in the DTO chain, is only
                    // logged as a warning.
                    Plugin.CrossLogger.CrossLogger.Current.Warn(ex.Message);
                }
            }
        }

        private void ActivateStatusTimer()
        {
            // Created only when none exists, so repeated calls never stack timers;
            // System.Timers.Timer repeats by default, firing every 5000 ms until disabled.
            if (_statusTimer == null)
            {
                _statusTimer = new Timer(_statusTimerDurationInMilliseconds);
                _statusTimer.Elapsed += StatusTimerElapsed;
                _statusTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Disposing and nulling lets the next ActivateStatusTimer create a fresh timer; when no
        /// timer exists the call does nothing.
        /// </summary>
        private void DeactivateStatusTimer()
        {
            try
            {
                if (_statusTimer != null)
                {
                    _statusTimer.Enabled = false;
                    _statusTimer.Elapsed -= StatusTimerElapsed;
                    _statusTimer.Dispose();
                    _statusTimer = null;
                }

            }
            catch (Exception ex)
            {
                Plugin.CrossLogger.CrossLogger.Current.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each period and queues another simulation read, whose reply
        /// reaches HandleRestoreCommandResponse through the subscription.
        /// </summary>
        void StatusTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            QueueSimulationCommand();
        }
    }
}
