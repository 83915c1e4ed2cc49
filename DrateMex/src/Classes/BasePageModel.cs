/*
 * Base view model for the app's pages, built on FreshMvvm's FreshBasePageModel, that gathers
 * shared popup handling through Rg.Plugins.Popup's PopupNavigation, a hamburger slide menu, a
 * floating button menu, navigation helpers that trim the navigation stack, and a few unit and
 * format helpers. Most popup methods queue their work with Device.BeginInvokeOnMainThread, so they
 * can be called from background threads. The wait popup is guarded by _isPopupShown and _wait, so
 * only one is shown at a time. Going back to an earlier page first checks for unsaved parameter
 * changes in the store chosen by the static ArchitectureFlowTypeEnum. If there are changes, it
 * asks the user before resetting values and trimming the stack.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using DrateMex.Pages;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using PlugCommandApi.IoTCommandServices;
using PlugCommandApi.Queuing;
using System.Linq;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Helpers;
using DrateMex.PageModels.Common;
using DrateMex.POC_Area.Pages;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Xamarin.Essentials;
using Xamarin.Forms;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.HamburgerSlideMenu.Models;
using DrateMex.Controls.Popup.PopupPages;
using DrateMex.Controls.FloatingButton;
using DrateMex.Resources.Localization;
using DrateMex.Pages.MultiAdapter.Common;
using Menu = DrateMex.Controls.HamburgerSlideMenu.Models.Menu;

namespace DrateMex.Classes
{
    public abstract class BasePageModel : FreshBasePageModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one value is shared by every page model; it decides which parameter store
        /// HasUserMadeAnyChanges and ReadPopupPageClosed consult.
        /// </summary>
        public static ArchitectureFlowType ArchitectureFlowTypeEnum { get; set; } = ArchitectureFlowType.TEMPLATE;


        /// <summary>
        /// The wait popup currently pushed by ShowWaitCursor; it is null when none is showing or
        /// after the user closed it with the back button.
        /// </summary>
        private zennetraPopupWaitPage _wait;
        private bool _isPopupShown = false;
        private bool _isWaitPopupClosedOnBackPressed = false;
        private bool _lockRequest;
        /// <summary>
        /// Set by DisableMultiClick and cleared by TimerElapsed once the bounce window ends.
        /// </summary>
        private bool _lockCommand;
        /// <summary>
        /// Keeps repeated disconnect notifications from stacking more than one disconnection dialog
        /// until the user dismisses the first.
        /// </summary>
        private bool _isDisconnectionPopupShowed;

        protected BasePageModel()
        {
        }

        /// <summary>
        /// Holds a navigation request while the discard-changes dialog is open, so
        /// ReadPopupPageClosed can finish it after the user confirms.
        /// </summary>
        protected Page _cachedPage;
        protected int _cachedPageType;

        #region HamburgerSlideMenu data

        private HamburgerSlideMenu _hamburgerSlideMenu;

        /// <summary>
        /// The setter raises PropertyChanged only when the instance actually changes.
        /// </summary>
        public HamburgerSlideMenu HamburgerSlideMenu
        {
            get =>
                _hamburgerSlideMenu;
            set
            {
                if (Equals(_hamburgerSlideMenu, value)) return;
                _hamburgerSlideMenu = value;
                RaisePropertyChanged(nameof(HamburgerSlideMenu));
            }
        }

        private List<IconHolder> _iconSource;

        public List<IconHolder> IconSource
        {
            get => _iconSource;
            set
            {
                if (Equals(IconSource, value)) return;
                _iconSource = value;
                RaisePropertyChanged(nameof(IconSource));
            }
        }

        private List<Menu> _menuSource;

        public List<Menu> MenuSource
        {
            get => _menuSource;
            set
            {
                if (Equals(MenuSource, value)) return;
                _menuSource = value;
                RaisePropertyChanged(nameof(MenuSource));
            }
        }

        /// <summary>
        /// Builds a new menu on each call and replaces the HamburgerSlideMenu property. The menu
        /// source must be fetched before InflateMenu can lay it out. It then wires the menu's
        /// events to this model's virtual handlers, so derived page models react by overriding
        /// those handlers.
        /// </summary>
        public HamburgerSlideMenu GetMenu(string deviceId, int menuType)
        {
            HamburgerSlideMenu = new HamburgerSlideMenu();
            MenuSource = HamburgerSlideMenu.GetMenuSource(deviceId, menuType);
            HamburgerSlideMenu.InflateMenu(MenuSource, menuType);
            HamburgerSlideMenu.MenuTapped += OnMenuTappedEvent;
            HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            HamburgerSlideMenu.IconHolderTapped += OnIconHolderTappedEvent;
            HamburgerSlideMenu.DisconnectTapped += OnDisconnectButtonTappedEvent;
            HamburgerSlideMenu.BreadcrumbTapped += OnBreadcrumbTappedEvent;
            return HamburgerSlideMenu;
        }

        /// <summary>
        /// Empty hook for derived page models; the base class ignores menu taps.
        /// </summary>
        protected virtual void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
        }

        protected virtual void OnSubMenuTappedEvent(object sender, EventArgs eventArgs)
        {
        }

        protected virtual void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
        }

        protected virtual void OnDisconnectButtonTappedEvent(object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// The default breadcrumb action opens the shared breadcrumb popup instance; overrides
        /// replace this behaviour.
        /// </summary>
        protected virtual void OnBreadcrumbTappedEvent(object sender, EventArgs eventArgs)
        {
            zennetraBreadcrumbPopup.GetInstance().ShowPopUp();
        }

        #endregion

        protected zennetraPopupProgressPage ProgressDialog;

        /// <summary>
        /// Unlike ShowProgressDialog, this pushes on top of whatever popups are already open, and
        /// it attaches no cancel handler.
        /// </summary>
        protected void ShowWriteProgressDialog()
        {
            Device.BeginInvokeOnMainThread(async () => {
                ProgressDialog = new zennetraPopupProgressPage(string.Empty, DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgWriteToDeviceMessage, string.Empty, string.Empty, String.Empty);
                await PopupNavigation.Instance.PushAsync(ProgressDialog);
            });
        }

        protected void ShowReadParametersDialog(bool hideCancelButton = false)
        {
            ShowProgressDialog(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgReadFromDevice,
                DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel, hideCancelButton);
        }

        /// <summary>
        /// Hides the wait popup first so its flags are reset, then pops any other popups so the
        /// progress dialog is shown alone. A cancel button is added only when hideCancelButton is
        /// false, and tapping it goes to ActionButtonClicked.
        /// </summary>
        protected void ShowProgressDialog(string title, string cancelstring, bool hideCancelButton = false)
        {
            Device.BeginInvokeOnMainThread(async () => {
                await HideWaitPopup();
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                }

                if (hideCancelButton)
                {
                    ProgressDialog = new zennetraPopupProgressPage(string.Empty, title, String.Empty, String.Empty,
                        String.Empty);
                }
                else
                {
                    ProgressDialog = new zennetraPopupProgressPage(string.Empty, title, cancelstring,
                        String.Empty, String.Empty);
                    ProgressDialog.OnActionButtonClicked += ActionButtonClicked;
                }

                await PopupNavigation.Instance.PushAsync(ProgressDialog);
            });
        }

        /// <summary>
        /// Cancels the template provider's read, then runs OnReadCancelClicked on a thread-pool
        /// thread, so overrides must move any UI work back to the main thread themselves.
        /// </summary>
        protected void ActionButtonClicked(object sender, EventArgs e)
        {
            ServiceProvider.Resolve<ITemplateParametersProvider>().CancelRead();
            Task.Run(()=>{OnReadCancelClicked();});
        }

        protected virtual void OnReadCancelClicked()
        {

        }

        /// <summary>
        /// Calls HideWaitPopup before popping the rest, so the wait flags are cleared as well as
        /// the progress dialog being closed.
        /// </summary>
        protected void HideProgressDialog()    //Method used to close the progress dialog.Called from background thread
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
            });
        }

        /// <summary>
        /// Clears open popups and shows the message. The wait for user input happens inside the
        /// queued lambda, so the caller returns at once and gets no result.
        /// </summary>
        protected void ShowErrorDialog(string message)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                var dialog = new zennetraDialogObject(message);
                await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialog));
                await dialog.WaitForUserInput();
            });
        }

        protected void SetProgressOfProgressDialog(int progress)
        {
            // The null check skips the update when no progress dialog has been created yet.
            Device.BeginInvokeOnMainThread(async () => { ProgressDialog?.SetProgress(progress, -1, -1); });
        } 

        /// <summary>
        /// Returns without pushing when a wait popup is already up or the port-change popup is
        /// showing. The flag is set before the awaited push, so a second call made during the push
        /// also returns early. Errors are logged, not rethrown.
        /// </summary>
        protected async Task ShowWaitCursor()
        {
            try
            {
                if (_isPopupShown)
                {
                    return;
                }

                if (PortChangeListener.IsPortChangePopUpShowed)
                    return;

                _isPopupShown = true;
                _wait = new zennetraPopupWaitPage();
                _wait.BackButtonPressedRaised += WaitCursorBackButtonPressedRaised;
                await PopupNavigation.Instance.PushAsync(_wait);
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "ShowWaitCursor");
            }
        }

        /// <summary>
        /// When the user closes the wait popup with the back button, the state is cleared so the
        /// next ShowWaitCursor can show a new one. The handler is also detached from the discarded
        /// page.
        /// </summary>
        private void WaitCursorBackButtonPressedRaised(object sender, EventArgs e)
        {
            (sender as zennetraPopupWaitPage).BackButtonPressedRaised -= WaitCursorBackButtonPressedRaised;
            _isWaitPopupClosedOnBackPressed = true;
            _wait = null;
            _isPopupShown = false;
        }

        /// <summary>
        /// Returns true when the click should be ignored. The first call locks for
        /// App.BouncePreventionTime milliseconds: with a value of 500, a click at 0 ms passes, a
        /// click at 200 ms is ignored, and a click at 600 ms passes again.
        /// </summary>
        protected bool DisableMultiClick()
        {
            if (_lockCommand)
            {
                return true;
            }
            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
            return false;
        }

        /// <summary>
        /// Returning false tells Device.StartTimer not to repeat, so the lock is released exactly
        /// once.
        /// </summary>
        private bool TimerElapsed()
        {
            _lockCommand = false;
            return false;
        }

        /// <summary>
        /// Acts only when this model pushed the wait popup, and it leaves the port-change popup
        /// untouched. When it acts, it pops every popup on the stack one at a time, not just the
        /// wait popup, and then clears the wait state.
        /// </summary>
        protected async Task HideWaitPopup()
        {
            try
            {
                if (!_isPopupShown || _wait == null)
                {
                    return;
                }

                if (PortChangeListener.IsPortChangePopUpShowed)
                    return;

                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    while (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                }
                _wait = null;
                _isPopupShown = false;
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "HideWaitPopup");
            }
        }

        /// <summary>
        /// Sets the wait popup's status label and does nothing when there is no wait popup. It does
        /// not switch to the main thread itself.
        /// </summary>
        protected void UpdateProcessStatus(string status)
        {
            try
            {
                if (_wait != null && _wait.processingStatus != null)
                {
                    _wait.processingStatus.Text = status;
                }
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "UpdateProcessStatus");
            }
        }

        /// <summary>
        /// Shows the disconnection dialog once per disconnection. Existing popups on the current
        /// page are cleared first. The page chosen for the push falls back to the application's
        /// main page when CurrentPage is null. Closing the dialog is handled by
        /// BluetoothDisconnectionPopupPopupPageClosed.
        /// </summary>
        protected async Task ShowDisconnectionPopup()
        {
            if (_isDisconnectionPopupShowed)
                return;

            await CurrentPage.Navigation.PopAllPopupAsync(true);
            var dialog = new zennetraDialogObject
            {
                Caption = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgBluetoothDisconnected,
                PosButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgOK
            };
            dialog.PopupPageClosed += BluetoothDisconnectionPopupPopupPageClosed;          
            if (((CurrentPage == null)))
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialog));
            }
            else
            {
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialog));
            }

            _isDisconnectionPopupShowed = true;
        }

        /// <summary>
        /// After the user dismisses the dialog, returns to the root page, de-initializes the
        /// parameter configuration singleton, and clears the flag so a later disconnection can show
        /// the dialog again.
        /// </summary>
        private async void BluetoothDisconnectionPopupPopupPageClosed(object sender, EventArgs e)
        {
            var dialog = sender as zennetraDialogObject;
            if (dialog == null)
            {
                return;
            }
            dialog.PopupPageClosed -= BluetoothDisconnectionPopupPopupPageClosed;
            if (((CurrentPage == null)))
            {
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            else
            {
                await CurrentPage.Navigation.PopToRootAsync();
            }

            ParameterConfigurationSingleton.GetInstance().DeInitSingleton();
            _isDisconnectionPopupShowed = false;
        }


        /// <summary>
        /// Fire-and-forget: the OK text goes in the negative-button slot with cancel enabled, and
        /// no close handler is attached, so the caller gets no result.
        /// </summary>
        public async void ShowAlertPopup(string message)
        {
            var dialog = new zennetraDialogObject(message)
            {
                IsCancelAvailable = true, NegButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgOK
            };
            await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialog)).ConfigureAwait(true);
        }
   
        /// <summary>
        /// When skipPages is 1, navigates immediately. For any other value, it first checks the
        /// current flow for unsaved changes. If there are changes, it stores the request and shows
        /// the discard dialog, and navigation then resumes in ReadPopupPageClosed only if the user
        /// confirms. Exceptions are logged through CrossLogger.
        /// </summary>
        public async void NavigateToSpecificPage(Page page, int skipPages)
        {
            try
            {
                if (skipPages != 1)
                {
                    _cachedPage = page;
                    _cachedPageType = skipPages;
                    bool hasChanged = HasUserMadeAnyChanges(ArchitectureFlowTypeEnum);
                    if (hasChanged)
                    {
                        ShowClearDialog();
                        return;
                    }
                    await CustomNavigation(page, skipPages);
                }
                else
                {
                    await CustomNavigation(page, skipPages);
                }
            }
            catch (Exception e)
            {
                Plugin.CrossLogger.CrossLogger.Current.Error(e.Message);
            }
        }

        /// <summary>
        /// Removes every page between the top page and index skipPages, then pops the top page.
        /// Example with six pages (0–5) and skipPages 2: the loop removes index 4 and then index 3,
        /// leaving 0,1,2,5, and the pop leaves page 2 visible. The loop walks downward so each
        /// removal does not shift indices still to be visited.
        /// </summary>
        private async Task CustomNavigation(Page page, int skipPages)
        {
            for (int i = page.Navigation.NavigationStack.Count - 2; i > skipPages; i--)
            {
                page.Navigation.RemovePage(page.Navigation.NavigationStack[i]);
            }

            // Short pause between the stack removals and the pop; PopPageModel(false, true) then
            // pops non-modally with animation.
            await Task.Delay(100);
            await CoreMethods.PopPageModel(false, true);
        }

        /// <summary>
        /// Asks whether to discard changes; the answer is handled in ReadPopupPageClosed, which
        /// uses _cachedPage and _cachedPageType.
        /// </summary>
        protected async void ShowClearDialog()
        {
            var dialog = GetDialogObject(String.Empty);
            dialog.PopupPageClosed += ReadPopupPageClosed;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog));
        }

        /// <summary>
        /// Builds the go-back confirmation with OK and Cancel buttons.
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
                NegButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel
            };
        }

        /// <summary>
        /// Detaches itself first so the dialog object does not call back again. On Cancel, the user
        /// stays on the page. On OK, it resets values in the store that matches the current flow,
        /// waits 1200 ms on iOS in the TEMPLATE flow, then performs the cached navigation. A flow
        /// value other than the three checked skips the reset but still navigates.
        /// </summary>
        private async void ReadPopupPageClosed(object sender, EventArgs e)
        {
            var dialog = sender as zennetraDialogObject;
            dialog.PopupPageClosed -= ReadPopupPageClosed;
            if (!dialog.PosResult)
            {
                return;
            }
            else
            {
                if (ArchitectureFlowTypeEnum == ArchitectureFlowType.CUSTOM)
                {
                    ParameterConfigurationSingleton.GetInstance().ResetValues();
                }
                else if (ArchitectureFlowTypeEnum == ArchitectureFlowType.GENERIC)
                {
                    ParameterConfigurationSingleton.GetInstance().ResetParameterValues();
                }
                else if (ArchitectureFlowTypeEnum == ArchitectureFlowType.TEMPLATE)
                {
                    ServiceProvider.Resolve<ITemplateParametersProvider>().ResetDeviceDtoParameterValues();
                    if(Device.RuntimePlatform=="iOS")
                        await Task.Delay(1200);
                }
                await CustomNavigation(_cachedPage, _cachedPageType);
            }
        }

        /// <summary>
        /// Does nothing when the top page is already of the given type. Otherwise it unsubscribes
        /// from process value events and stops command queue processing, then pops from the main
        /// page's stack until the top page's full type name matches or the stack is empty. If a pop
        /// leaves the same page on top, for example at the root or after a logged failure, the loop
        /// stops instead of spinning.
        /// </summary>
        public async void PopTillPageType(Type type)
        {
            Page lastPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            if (lastPage == null)
            {
                return;
            }
            else
            {
                if (lastPage.GetType().FullName != type.FullName)
                {
                    IoTProcessDataService.Instance.UnsubscribeFromIoTCoreProcessValueEvents();
                    QueueProcessor.Instance.ShouldProcessCommands = false;
                    while(true)
                    {
                        Page page = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                        if (page == null || page.GetType().FullName == type.FullName)
                        {
                            break;
                        }
                        try
                        {
                            await Application.Current.MainPage.Navigation.PopAsync();

                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                        if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() == page)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes pages from index Count-2 down to index 3 without popping, keeping the first
        /// three pages and the top page. Example: seven pages (0–6) become 0,1,2,6.
        /// </summary>
        public void PopTillMOS(Type type, Page page)
        {
            for (int i = page.Navigation.NavigationStack.Count - 2; i > 2; i--)
            {
                page.Navigation.RemovePage(page.Navigation.NavigationStack[i]);
            }
        }

        /// <summary>
        /// Converts Celsius to Fahrenheit when the current unit string contains the exact degree-F
        /// text shown, so 25 becomes 25 × 1.8 + 32 = 77. Otherwise the value is returned unchanged.
        /// </summary>
        public static double ConvertValueAsPerUnit(double returnValue)
        {
                
            if (!string.IsNullOrEmpty(ParameterConfigurationSingleton.TCCCurrentUnit) && ParameterConfigurationSingleton.TCCCurrentUnit.Contains("ºF"))
            {
                returnValue = returnValue * 1.8f + 32;
            }
            return returnValue;
        }

        /// <summary>
        /// Uses the passed unit: when it contains the degree-C text, Fahrenheit is converted to
        /// Celsius, so 77 becomes (77 − 32) / 1.8 = 25. When it contains the degree-F text, Celsius
        /// is converted to Fahrenheit. Each check matches its degree character exactly as written.
        /// </summary>
        public static double ConvertValueAsPerRespectiveUnit(double returnValue)
        {
            if (!string.IsNullOrEmpty(ParameterConfigurationSingleton.TCCPassedUnit) && ParameterConfigurationSingleton.TCCPassedUnit.Contains("°C"))
            {
                returnValue = (returnValue - 32) / 1.8f;
            }
            if (!string.IsNullOrEmpty(ParameterConfigurationSingleton.TCCPassedUnit) && ParameterConfigurationSingleton.TCCPassedUnit.Contains("ºF"))
            {
                returnValue = returnValue * 1.8f + 32;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns false when _lockRequest is set or on any exception. It returns true when the
        /// description file for the current vendor and device IDs is already available. Otherwise
        /// it returns the result of DownloadIODD, which asks the user with the confirm message
        /// before downloading.
        /// </summary>
        protected async Task<bool> CheckforIODDFileDownload()
        {
            try
            {
                if (!_lockRequest)
                {
                    if (!BTPlug.ProcessValueParser.ProcessValueParser.Instance.IsIoddAvailable(BTPlug.ProcessValueParser.ProcessValueParser.VendorIDInDecimal, BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal))
                    {
                        DownloadIODD download = new DownloadIODD();
                        return await download.DownloadIODDFromInternet(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgLoadIODDConfirm, BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal, BTPlug.ProcessValueParser.ProcessValueParser.VendorIDInDecimal, true);
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "CheckforIODDFileDownload");
                return false;
            }
        }

        /// <summary>
        /// Forwards the page's disappearing event to the content view; a null view is ignored.
        /// </summary>
        public void DeAllocatePV(BaseContentView contentView)
        {
            if (contentView != null)
                contentView.ViewIsDisappearing();
        }

        /// <summary>
        /// Forwards the page's appearing event to the content view; a null view is ignored.
        /// </summary>
        public void AllocatePV(BaseContentView contentView)
        {
            if (contentView != null)
                contentView.ViewIsAppearing();
        }

        /// <summary>
        /// CUSTOM checks ContainsDirtyChange on the configuration steps, GENERIC checks HasChanges,
        /// and TEMPLATE checks the device DTO's parameter menus. A missing provider or DTO counts
        /// as no changes, and any other flow value returns false.
        /// </summary>
        public static bool HasUserMadeAnyChanges(ArchitectureFlowType architectureFlowType)
        {
            if (architectureFlowType == ArchitectureFlowType.CUSTOM)
            {
                return ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.FirstOrDefault(x => x.ContainsDirtyChange) != null;
            }

            if (architectureFlowType == ArchitectureFlowType.GENERIC)
            {
                return ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.FirstOrDefault(x => x.HasChanges) != null;
            }

            if (architectureFlowType == ArchitectureFlowType.TEMPLATE)
            {
                var provider = ServiceProvider.Resolve<ITemplateParametersProvider>();
                ParameterMenuDto changedMenu = provider?.GetDeviceDto()?.ParametersMenuDtos.FirstOrDefault(x => x.ContainsDirtyChange);
                return changedMenu != null;
            }

            return false;
        }

        /// <summary>
        /// Maps the display format to a .NET custom numeric format: "Dec.2" gives "0.00", so
        /// 3.14159 prints as "3.14". Unknown formats fall back to two decimals. A null rule gives
        /// an empty string, which ToString treats as the general format.
        /// </summary>
        public string GetStringFormat(Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceParameterConversationRuleDto format)
        {
            if (format != null)
            {
                switch (format.DisplayFormat)
                {
                    case "Dec.1":
                        return "0.0";
                    case "Dec.2":
                        return "0.00";
                    case "Dec.3":
                        return "0.000";
                    default:
                        return "0.00";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Only when there are exactly three pages does it replace the third page's content with a
        /// fresh diagnosis view. The same collection is returned, changed in place.
        /// </summary>
        protected ObservableCollection<ContentView> UpdateDiagnosisView(ObservableCollection<ContentView> carouselPages)
        {
            int diagnosisPos = 2;
            if (carouselPages != null && carouselPages.Count == 3)
            {
                carouselPages[diagnosisPos].Content = ServiceProvider.Resolve<ITemplateParametersProvider>().GetDiagnosisView();
            }

            return carouselPages;
        }

        /// <summary>
        /// Pops every popup one at a time. Unlike HideWaitPopup, it leaves _wait and _isPopupShown
        /// unchanged and ignores the port-change popup.
        /// </summary>
        protected async Task HideAllCurrentPopups()
        {
            try
            {
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    while (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.CrossLogger.CrossLogger.Current.Log(e);
            }
        }

        #region Floating Menu

        /// <summary>
        /// Created on first access and shared by every page model, so handlers attached by one
        /// model stay on the menu until that model detaches them.
        /// </summary>
        public static FloatingButtonMenu floatingButtonMenu
        {
            get
            {
                if (_floatingButtonMenu == null)
                {
                    _floatingButtonMenu = new FloatingButtonMenu();
                }
                return _floatingButtonMenu;
            }
        }

        private static FloatingButtonMenu _floatingButtonMenu;

        /// <summary>
        /// The callback from SetFloatingMenu; it receives the Id of the tapped menu item.
        /// </summary>
        private Action<string> _menuAction;

        private ImageSource _floatButtonImage = ImageSource.FromFile("openmenu.png");

        public ImageSource FloatButtonImage
        {
            get => _floatButtonImage;
            set
            {
                if (Equals(_floatButtonImage, value)) return;
                _floatButtonImage = value;
                RaisePropertyChanged(nameof(FloatButtonImage));
            }
        }

        private bool _showMenuItems;

        /// <summary>
        /// Besides raising PropertyChanged, the setter swaps the floating button icon between the
        /// close and open images.
        /// </summary>
        public bool ShowMenuItems
        {
            get
            {
                return _showMenuItems;
            }
            set
            {
                if (_showMenuItems == value)
                {
                    return;
                }

                _showMenuItems = value;
                RaisePropertyChanged(nameof(ShowMenuItems));

                if (ShowMenuItems)
                {
                    FloatButtonImage = ImageSource.FromFile("close.png");
                }
                else
                {
                    FloatButtonImage = ImageSource.FromFile("openmenu.png");
                }
            }
        }

        /// <summary>
        /// Pushes the shared menu without awaiting and stores the callback. Handlers for item taps,
        /// outside clicks and any popup being popped all lead to UnAssignedMethods, which detaches
        /// them again.
        /// </summary>
        public void SetFloatingMenu(Action<string> callback, FloatingButtonMenu.MenuTypeEnum menuTypeEnum)
        {
            if (PopupNavigation.Instance.PopupStack.Count == 0) //button was not pressed twice
            {
                floatingButtonMenu.MenuType = menuTypeEnum;
                PopupNavigation.Instance.PushAsync(floatingButtonMenu);
                PopupNavigation.Instance.Popped += Instance_Popped;
                floatingButtonMenu.MenuItemClicked += MenuItem_Tapped;
                floatingButtonMenu.OutsideClicked += FloatingButtonMenu_OutsideClicked;
                ShowMenuItems = true;
                _menuAction = callback;
            }
        }

        private void FloatingButtonMenu_OutsideClicked(object sender, EventArgs e)
        {
            UnAssignedMethods();
        }

        private void Instance_Popped(object sender, Rg.Plugins.Popup.Events.PopupNavigationEventArgs e)
        {
            UnAssignedMethods();
        }

        /// <summary>
        /// Closes and detaches first, then passes the Id of the IconHolder carried as the tap
        /// parameter to the stored callback.
        /// </summary>
        private void MenuItem_Tapped(object sender, EventArgs e)
        {
            UnAssignedMethods();
            var obj = e as TappedEventArgs;
            _menuAction?.Invoke((obj.Parameter as IconHolder).Id);
        }

        /// <summary>
        /// The handlers are removed before PopAllAsync starts, so the pop does not fire
        /// Instance_Popped again on this model. The pop itself is not awaited.
        /// </summary>
        private void UnAssignedMethods()
        {
            ShowMenuItems = false;
            PopupNavigation.Instance.Popped -= Instance_Popped;
            floatingButtonMenu.MenuItemClicked -= MenuItem_Tapped;
            floatingButtonMenu.OutsideClicked -= FloatingButtonMenu_OutsideClicked;
            PopupNavigation.Instance.PopAllAsync(true);
        }

        /// <summary>
        /// Resets the button icon state when the page goes away; the floating menu handlers are
        /// detached only through UnAssignedMethods.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            ShowMenuItems = false;
        }

        #endregion
    }
}
