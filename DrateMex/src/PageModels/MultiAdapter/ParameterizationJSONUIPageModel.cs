/*
 * Runs a device parameterization screen that builds its slide menu, overview tiles and carousel
 * pages from views supplied by the template parameters provider. It also takes read, write,
 * progress and error reports for parameter values. The constructor sets everything up in a fixed
 * order: menu, static loader and warning callbacks, overview, carousel, then registration with the
 * provider. The Read and Write buttons show a wait cursor and then run the provider on a
 * background task, passing this instance. The Started, Finished, progress and error methods move
 * their UI work onto the main thread to swap popups and refresh views. View rebuilding shares the
 * provider's static ParameterReadLock, and appearing or disappearing adds or removes the
 * Bluetooth-disconnect and process-value subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateMex.Classes;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.LRPExport;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Classes.Utility;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.Popup.PopupPages;
using DrateMex.Pages;
using DrateMex.Pages.Common;
using DrateMex.Pages.MultiAdapter;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.PageModels.MultiAdapter.Common;
using DrateMex.Services.TemplateParameters;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using DrateMex.Resources.Localization;
using System.Threading.Tasks;
using SkiaSharp;
using DrateMex.POC_Area.PageModels;
using DrateMex.Controls.HamburgerSlideMenu.Models;
using DrateMex.Classes.GenericParameterization;
using static DrateMex.Pages.MultiAdapter.ParameterizationJSONUIPage;
using Rg.Plugins.Popup.Pages;
using Plugin.CrossBluetooth.Shared.Classes.Models;

namespace DrateMex.PageModels.MultiAdapter
{
    /// <summary>
    /// Binds the parameterization page to one ITemplateParametersProvider and passes itself to that
    /// provider as the target for read and write reports.
    /// </summary>
    public class ParameterizationJSONUIPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {

        public delegate void ShowLoader(Boolean doShow);

        public delegate void ShowWarning(Boolean doShow);

#pragma warning restore CA1009 // Declare event handlers correctly
        /// <summary>
        /// Static, so each constructed page model replaces the previous one's handler; only the
        /// most recently created instance reacts to loader requests.
        /// </summary>
        public static ShowLoader ShowLoaderCallback;

#pragma warning restore CA1009 // Declare event handlers correctly
        public static ShowWarning ShowWarningCallback;
        /// <summary>
        /// Starts as the localized overview caption and is replaced by the selected sub-menu title
        /// once SetTitleOfSelectedPage runs.
        /// </summary>
        private String _pageTitle = DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtParameterizationOverview;
        public String PageTitle
        {
            get => _pageTitle;
            set
            {
                if (string.Equals(_pageTitle,value))
                    return;

                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        private Boolean _isWarningVisible;
        public Boolean IsWarningVisible
        {
            get => _isWarningVisible;
            set
            {
                if (_isWarningVisible == value)
                    return;

                _isWarningVisible = value;
                RaisePropertyChanged(nameof(IsWarningVisible));
            }
        }

        private List<ContentView> _carouselPages;
        public List<ContentView> CarouselPages
        {
            get { return _carouselPages; }
            set
            {
                if (Equals(_carouselPages, value))
                    return;

                _carouselPages = value;
                RaisePropertyChanged(nameof(CarouselPages));
            }
        }

        private List<Controls.HamburgerSlideMenu.Models.Menu> _menuSource = default;
        public List<Controls.HamburgerSlideMenu.Models.Menu> MenuSource
        {
            get { return _menuSource; }
            set
            {
                if (Equals(MenuSource, value))
                    return;

                _menuSource = value;
                RaisePropertyChanged(nameof(MenuSource));
            }
        }

        private HamburgerSlideMenu _slideMenu;
        public HamburgerSlideMenu SlideMenu
        {
            get { return _slideMenu; }
            set
            {
                if (Equals(_slideMenu, value))
                    return;

                _slideMenu = value;
                RaisePropertyChanged(nameof(SlideMenu));
            }
        }

        private StackLayout _view;
        public StackLayout OverviewStackLayout
        {
            get { return _view; }
            set
            {
                if (Equals(_view, value))
                    return;

                _view = value;
                RaisePropertyChanged(nameof(OverviewStackLayout));
            }
        }

        /// <summary>
        /// Starts true. Switching from false to true refreshes the tile flags and the UI. Setting
        /// true while it is already true returns early and refreshes nothing.
        /// </summary>
        private Boolean _showOverViewMenu = true;
        public Boolean ShowOverViewMenu
        {
            get { return _showOverViewMenu; }
            set
            {
                if (_showOverViewMenu == value)
                    return;

                _showOverViewMenu = value;
                RaisePropertyChanged(nameof(ShowOverViewMenu));
                if (_showOverViewMenu)
                {
                    // Tile flags are recomputed before the UI refresh so that the redrawn tiles
                    // show the current dirty and invalid state.
                    UpdateOverviewTiles();
                    RefereshUIDelegate();
                }
            }
        }

        private readonly ITemplateParametersProvider _templateParametersProvider;

        /// <summary>
        /// Order matters: the slide menu and overview read the provider's menus and device DTO, and
        /// registering the callback comes last, after all views exist.
        /// </summary>
        public ParameterizationJSONUIPageModel(ITemplateParametersProvider templateParametersProvider)
        {
            _templateParametersProvider = templateParametersProvider;
            InitSlideMenuView();
            ShowLoaderCallback = ShowProgress;
            ShowWarningCallback = ShowWarningCallBack_Invoked;
            // Over view tile loading
            LoadOverviewView();
            InitCarouselPages();
            _templateParametersProvider.SetCallback(this);
        }

        /// <summary>
        /// First recomputes IsDirty and IsInvalid on every parameter menu. Each overview tile then
        /// copies those flags from the menu with the same Id. For example, tile Id 3 takes the
        /// flags of menu Id 3. Tiles compute their own flags only when the menu list is null.
        /// </summary>
        internal void UpdateOverviewTiles()
        {
            foreach (ParameterMenuDto parameterMenu in _templateParametersProvider.GetDeviceDto()?.ParametersMenuDtos)
            {
                parameterMenu.IsDirty = parameterMenu.ContainsDirtyChange;
                parameterMenu.IsInvalid = parameterMenu.HasValidationError;
            }
            foreach (ParameterMenuDto parameterMenu in _templateParametersProvider.GetDeviceDto()?.OverviewTiles)
            {
                if (_templateParametersProvider.GetDeviceDto().ParametersMenuDtos == null)
                {
                    parameterMenu.IsDirty = parameterMenu.ContainsDirtyChange; ;
                    parameterMenu.IsInvalid = parameterMenu.HasValidationError;
                }
                else
                {
                    parameterMenu.IsDirty = _templateParametersProvider.GetDeviceDto().ParametersMenuDtos.Where(a => a.Id == parameterMenu.Id).FirstOrDefault().ContainsDirtyChange;
                    parameterMenu.IsInvalid = _templateParametersProvider.GetDeviceDto().ParametersMenuDtos.Where(a => a.Id == parameterMenu.Id).FirstOrDefault().HasValidationError;
                }
            }
        }

        /// <summary>
        /// Marshals to the main thread because IsWarningVisible raises a bound property change. The
        /// branch simply copies doShow into the property.
        /// </summary>
        public void ShowWarningCallBack_Invoked(Boolean doShow)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (doShow)
                {
                    IsWarningVisible = true;
                }
                else
                {
                    IsWarningVisible = false;
                }
            });
        }

        public override void Init(object initData)
        {
        }

        /// <summary>
        /// Builds a fresh StackLayout under the provider's read lock, so this does not interleave
        /// with UpdateCarouselPages swapping content. It fills the layout with the children of the
        /// provider's overview layout.
        /// </summary>
        public StackLayout LoadOverviewView()
        {
            lock (TemplateParametersProvider.ParameterReadLock)
            {
                OverviewStackLayout = new StackLayout();
                List<View> views = new List<View>();
                // The children are copied into a separate list first, so the loop below does not
                // enumerate the provider layout's Children collection while the views are added to
                // the new layout.
                views.AddRange(((Layout<View>)_templateParametersProvider.GetOverviewView()).Children);
                foreach (View view in views)
                {
                    OverviewStackLayout.Children.Add(view);
                }
                // Only IsDirty is refreshed here. Unlike UpdateOverviewTiles, IsInvalid is
                // untouched, and tiles use their own ContainsDirtyChange rather than the matching
                // menu's value.
                foreach (ParameterMenuDto parameterMenu in _templateParametersProvider.GetDeviceDto()?.ParametersMenuDtos)
                {
                    parameterMenu.IsDirty = parameterMenu.ContainsDirtyChange;
                }
                foreach (ParameterMenuDto parameterMenu in _templateParametersProvider.GetDeviceDto()?.OverviewTiles)
                {
                    parameterMenu.IsDirty = parameterMenu.ContainsDirtyChange;
                }
                return OverviewStackLayout;
            }
        }


        /// <summary>
        /// Installed as ShowLoaderCallback. It runs on the main thread because the wait popup is
        /// UI, and true shows it while false hides it.
        /// </summary>
        private void ShowProgress(Boolean doShow)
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

        /// <summary>
        /// Runs once per instance, because the null check skips it when a menu already exists. The
        /// menu entries come from the keys of the provider's parameter-menu dictionary, with
        /// simulation and BLOB options taken from the device DTO and the provider.
        /// </summary>
        private void InitSlideMenuView()
        {
            if (SlideMenu is null)
            {
                SlideMenu = new HamburgerSlideMenu();

                var viewKeys = new List<ParameterMenuDto>(_templateParametersProvider.GetParameterMenus().Keys);
                MenuSource = SlideMenu.GetMenuSource(viewKeys, _templateParametersProvider.GetDeviceDto().HasSimulationMode,
                    _templateParametersProvider.IsBLOBFunctionalitySupported());
                SlideMenu.InflateMenu(MenuSource, 2);
                // A breadcrumb tap opens the shared breadcrumb popup instance.
                SlideMenu.BreadcrumbTapped += BreadcrumbTappedEvent;
            }
        }

        private void BreadcrumbTappedEvent(object sender, EventArgs eventArgs)
        {
            zennetraBreadcrumbPopup.GetInstance(null).ShowPopUp();
        }

        private void InitCarouselPages()
        {
            CarouselPages = GetCarouselPages();
        }

        /// <summary>
        /// Reuses the existing ContentView wrappers and replaces each one's Content by position:
        /// page i gets the i-th view of the provider dictionary. With three pages, values 0, 1 and
        /// 2 are used. The overview is then rebuilt and the UI refreshed.
        /// </summary>
        private void UpdateCarouselPages()
        {
            try
            {
                lock (TemplateParametersProvider.ParameterReadLock)
                {
                    var viewKeys = _templateParametersProvider.GetParameterMenus()?.Values;

                    // Relies on the provider returning at least as many views, in the same order,
                    // as when the pages were created. If it returns fewer, ElementAt throws and
                    // the catch below logs the exception. The remaining pages then keep their old
                    // content, and the overview reload is skipped.
                    for (int i = 0; i < CarouselPages.Count; i++)
                    {
                        CarouselPages[i].Content = viewKeys.ElementAt(i);
                    }
                }
                LoadOverviewView();
                RefereshUIDelegate();
            }
            catch (Exception ex)
            {
                // Any failure is only written to the console and is not rethrown to the
                // main-thread caller.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Creates one ContentView per provider dictionary entry, in the dictionary's enumeration
        /// order, wrapping the value view. The keys (menu DTOs) are not used here.
        /// </summary>
        private List<ContentView> GetCarouselPages()
        {
            var viewKeys = _templateParametersProvider.GetParameterMenus();
            List<ContentView> carouselPages = new List<ContentView>();

            foreach (var keyValuePair in viewKeys)
            {
                carouselPages.Add(
                    new ContentView
                    {
                        Content = keyValuePair.Value
                    });
            }
            return carouselPages;
        }

        /// <summary>
        /// Finds the sub-menu list under the localized Parameterization entry. It then takes the
        /// title at the carousel index and marks that sub-menu selected. When ShowOverViewMenu is
        /// false, the index is shifted by one, so carousel index 2 maps to sub-menu 3.
        /// </summary>
        public void SetTitleOfSelectedPage(int selectedPageIndex)
        {
            if (MenuSource != null)
            {
                if (ShowOverViewMenu)
                {
                    PageTitle = MenuSource.Find((x => x.Title.Equals(cmnLocalization.pvrResource.TxtParameterization))).SubMenus[selectedPageIndex].Title;
                    SlideMenu.SetSelectedSubMenu(selectedPageIndex, cmnLocalization.pvrResource.TxtParameterization);
                }
                else
                {
                    PageTitle = MenuSource.Find((x => x.Title.Equals(cmnLocalization.pvrResource.TxtParameterization))).SubMenus[selectedPageIndex + 1].Title;
                    SlideMenu.SetSelectedSubMenu(selectedPageIndex + 1, cmnLocalization.pvrResource.TxtParameterization);
                }
            }

        }


        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription from this instance,
        /// even after repeated export clicks.
        /// </summary>
        public void ExportLRPFilesClicked()
        {
            ParameterFileExportHelper.Instance.OnLRPFileExportErrorOccuredHandler -= OnLRPExportErrorOcurred;
            ParameterFileExportHelper.Instance.OnLRPFileExportErrorOccuredHandler += OnLRPExportErrorOcurred;
            ParameterFileExportHelper.Instance.ExportLRP();
        }

        /// <summary>
        /// The wait cursor is awaited before the write starts. The provider write then runs on the
        /// thread pool, so the UI thread stays free to show progress.
        /// </summary>
        public async void OnWriteToDeviceClicked()
        {
            await ShowWaitCursor();
            await Task.Run(() =>
            {
                _templateParametersProvider.WriteParameterValues(this, false);
            });
        }

        /// <summary>
        /// Waits 1.5 seconds before popping the page model.
        /// </summary>
        public async void PopViewModel()
        {
            await Task.Delay(1500);
            await CoreMethods.PopPageModel(false, true);
        }

        public async void OnReadFromDeviceClicked()
        {
            await ShowWaitCursor();
            await Task.Run(() =>
            {
                _templateParametersProvider.ReadParameterValues(this);
            });
        }

        /// <summary>
        /// Hides the wait cursor and opens the read dialog on the main thread. The console line
        /// runs immediately, before that queued work.
        /// </summary>
        public void StartedReadingParameterValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                ShowReadParametersDialog(false);
            });
            Console.WriteLine("Started reading parameter values");
        }

        /// <summary>
        /// Swaps the wait cursor for the write progress dialog on the main thread.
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
        /// Refreshes the carousel and overview with the newly read views first. Only if a popup,
        /// such as the read dialog, is still open does it close it, reset the overview and title to
        /// index 0, and re-subscribe process-value events when required. The span update runs in
        /// every case.
        /// </summary>
        public void FinishedReadingParameterValues(string isFor, List<POC_Area.PageModels.CockpitProcessValuePage.ProcessParameterModel> processParameterModels)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                UpdateCarouselPages();
                await HideWaitPopup();
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    ShowOverViewMenu = true;
                    SetTitleOfSelectedPage(0);
                    if (ParameterConfigurationSingleton.IsPVRequiredInParameter)
                    {
                        ProcessValueSingleton.Instance.SubscribeToIoTEvents();
                    }
                }
                SlideMenu.UpdateSpanValue();
            });
        }

        /// <summary>
        /// A completed write is reported as a success toast through CancelPopup.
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
        /// Closes the top popup and then pushes a success or failure toast when requested.
        /// </summary>
        async void CancelPopup(Boolean showSuccessPopup, Boolean isSuccess)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            if (showSuccessPopup)
            {
                var toast = new zennetraPopupToastPage(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgWriteToDeviceSuccess, ToastPopupIcon.Ok);
                if (!isSuccess)
                    toast = new zennetraPopupToastPage(DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgWriteToDeviceFailure, ToastPopupIcon.Error);
                await PopupNavigation.Instance.PushAsync(toast);
            }
            // When the provider's static flag asks for a follow-up read, it refreshes the UI and
            // waits 2.5 seconds. It then forces the overview menu back on and starts a new read
            // from the device.
            if (TemplateParametersProvider._needToDoReadFunction)
            {
                Device.BeginInvokeOnMainThread(() => { RefereshUIDelegate(); });
                await Task.Delay(2500);
                if (!ShowOverViewMenu)
                    ShowOverViewMenu = true;
                OnReadFromDeviceClicked();
            }
        }

        /// <summary>
        /// Progress reports come in off the UI thread, so the dialog update is posted to the main
        /// thread.
        /// </summary>
        public void OnProgressUpdated(int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetProgressOfProgressDialog(progress);
            });
        }

        /// <summary>
        /// Handles only SingleDataEventArgs. A payload that is not ErrorCodes becomes null through
        /// the as-cast, and OnErrorOcurred then only closes popups.
        /// </summary>
        public void OnLRPExportErrorOcurred(object sender, EventArgs e)
        {
            if (e != null && e is SingleDataEventArgs)
            {
                var args = e as SingleDataEventArgs;
                var error = args.Data as ErrorCodes;
                OnErrorOcurred(error);
            }
        }

        /// <summary>
        /// Always hides the wait cursor and clears every open popup first, even when error is null.
        /// Then it picks the message by code. An empty dictionary shows the nothing-to-write toast,
        /// and a null reference model shows the error's own text. Every other code shows an alert.
        /// </summary>
        public async void OnErrorOcurred(ErrorCodes error)
        {
            // Popping popup
            await HideWaitPopup();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            if (error != null)
            {
                if (error.ErrorCode == (int)ParameterizationErrorStatusCode.EmptyDictionaryError)
                {

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        zennetraPopupToastPage toast = new zennetraPopupToastPage(DrateMex.Resources.Localization.cmnLocalization.pvrResource.dlgNothingToWriteError, ToastPopupIcon.Error);
                        await PopupNavigation.Instance.PushAsync(toast);
                    });
                }
                else if (error.ErrorCode == (int)ParameterizationErrorStatusCode.ReferenceModelNull)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        zennetraPopupToastPage toast = new zennetraPopupToastPage(error.ErroMessage, ToastPopupIcon.Error);
                        await PopupNavigation.Instance.PushAsync(toast);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Block parameterization errors show an OK-only alert and always re-read
                        // afterwards. For other errors, an OK/Cancel alert re-reads only when OK,
                        // which returns true, is chosen.
                        if (error.IsBlockParameterizationError)
                        {
                            await Application.Current.MainPage.DisplayAlert(cmnLocalization.pvrResource.DlgErrorHeading, DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgWriteError + ' ' + error.ErroMessage, DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgOK);
                            OnReadFromDeviceClicked();
                        }
                        else if (await Application.Current.MainPage.DisplayAlert(cmnLocalization.pvrResource.DlgErrorHeading, DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgWriteError + ' ' + error.ErroMessage, DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgOK, DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel))
                        {
                            OnReadFromDeviceClicked();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Goes back to the master overview node from the current page.
        /// </summary>
        public void NavigateBackToMasterOverview()
        {
            NavigateToSpecificPage(CurrentPage, (int)Nodes.MasterOverViewNodeId);
        }

        /// <summary>
        /// Goes back to the cockpit node from the current page.
        /// </summary>
        public void NavigateBackToCockpit()
        {
            NavigateToSpecificPage(CurrentPage, (int)Nodes.CockpitNodeId);
        }

        public void NavigateToHelpScreen()
        {
            CoreMethods.PushPageModel<HelpPageModel>();
        }

        /// <summary>
        /// Goes to the adapter tab from the current page.
        /// </summary>
        public void NavigateToBTAdapterScreen()
        {
            NavigateToSpecificPage(CurrentPage, (int)Tabs.ADTab);
        }

        /// <summary>
        /// Removes any existing DeviceInfoPageModel from navigation before pushing a new one with
        /// the "TN" argument.
        /// </summary>
        public async void OnDeviceInfoClicked()
        {
            CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>();
            await CoreMethods.PushPageModel<DeviceInfoPageModel>("TN");
        }

        public async void NavigateToRecordingData()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>();
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>("true");
        }

        public async void NavigateToSimulation()
        {
            CoreMethods.RemoveFromNavigation<SimulationJSONUIPageModel>();
            await CoreMethods.PushPageModel<SimulationJSONUIPageModel>();
        }

        public async void NavigateToRecordingSettings()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>();
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>("true");
        }

        /// <summary>
        /// Mirrors the subscriptions made in ViewIsAppearing, so the handlers do not stack up over
        /// repeated appear and disappear cycles.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // We should do unsubscription here.
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            ParameterFileExportHelper.Instance.OnLRPFileExportErrorOccuredHandler -= OnLRPExportErrorOcurred;
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Subscribes first, then reloads carousel and overview content before calling the base.
        /// Afterwards it forces the overview menu on and selects the first page title.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            if (ParameterConfigurationSingleton.IsPVRequiredInParameter)
            {
                ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            }
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            UpdateCarouselPages();
            base.ViewIsAppearing(sender, e);
            ShowOverViewMenu = true;
            SetTitleOfSelectedPage(0);
        }

        /// <summary>
        /// Cancelling a read restores the process-value subscription, as a finished read does when
        /// the dialog was open.
        /// </summary>
        protected override void OnReadCancelClicked()
        {
            if (ParameterConfigurationSingleton.IsPVRequiredInParameter)
            {
                ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            }
        }

        internal async void NavigateToBLOBTransferPage()
        {
            CoreMethods.RemoveFromNavigation<BLOBTransferPageModel>();
            await CoreMethods.PushPageModel<BLOBTransferPageModel>("true");
        }

        /// <summary>
        /// Each Bluetooth disconnection while the page is shown opens the disconnection popup.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// Closes every popup that is currently shown.
        /// </summary>
        public async void HideAllPopUps()
        {
            await HideAllCurrentPopups();
        }
    }
}
