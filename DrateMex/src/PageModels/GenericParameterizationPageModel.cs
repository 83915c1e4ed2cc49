/*
 * Drives a device parameterization screen. Carousel pages, an overview scroll view and a slide
 * menu are all built from the menus the injected parameters provider returns, and the page model
 * registers itself as that provider's callback. Read and write requests show a wait cursor and
 * then run the provider on a background thread. The provider reports start, progress and finish
 * back through the callback methods, which move to the main thread to swap popups and refresh page
 * content and titles. A finished write shows a toast, waits, and then reads the device again. The
 * class also handles navigation, LRP export errors and Bluetooth disconnection while the page is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes;
using DrateMex.Classes.LRPExport;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.Utility;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.HamburgerSlideMenu.Models;
using DrateMex.Controls.Popup.PopupPages;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Localization;
using DrateMex.Services.GenericParameters;
using Newtonsoft.Json;
using Plugin.CrossBluetooth;
using Xamarin.Forms;

namespace DrateMex.PageModels
{
    public class GenericParameterizationPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        #region Constructor

        /// <summary>
        /// The carousel pages, overview and slide menu are built before SetCallback runs. Any
        /// callback the provider then makes finds CarouselPages and MenuSource already in place,
        /// which UpdateCarouselPages and SetTitleOfSelectedPage depend on.
        /// </summary>
        public GenericParameterizationPageModel(IGenericParametersProvider genericParametersProvider)
        {
            _genericParameterProvider = genericParametersProvider;

            /// initialize the carousel pages
            InitCarouselPages();

            LoadOverviewView();

            InitSlideMenuView();

            _genericParameterProvider.SetCallback(this);
        }

        #endregion Constructor

        #region Properties

        private string _pageTitle = null;

        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }
            set
            {
                // An ordinal comparison means a title equal to the current one raises no
                // PropertyChanged.
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitle = value;

                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        private List<ContentView> _carouselPages = null;

        public List<ContentView> CarouselPages
        {
            get { return _carouselPages; }
            set
            {
                // For a List, Object.Equals compares references. Assigning the same list instance
                // again, even with changed items, raises no notification. UpdateCarouselPages
                // therefore edits each page's Content in place rather than reassigning the list.
                if (System.Object.Equals(CarouselPages, value))
                {
                    return;
                }

                _carouselPages = value;

                RaisePropertyChanged(nameof(CarouselPages));
            }
        }


        private ScrollView _view;
        /// <summary>
        /// Despite its name, this holds a ScrollView. LoadOverviewView assigns a new instance on
        /// every call, so the change is always notified.
        /// </summary>
        public ScrollView OverviewStackLayout
        {
            get
            {
                return _view;
            }
            set
            {
                if (System.Object.Equals(_view, value))
                {
                    return;
                }

                _view = value;

                RaisePropertyChanged(nameof(OverviewStackLayout));
            }
        }


        /// <summary>
        /// Exposes the inherited HamburgerSlideMenu instance under a bindable name.
        /// </summary>
        public HamburgerSlideMenu SlideMenu => HamburgerSlideMenu;


        private bool showOverViewMenu = true;

        /// <summary>
        /// When this is false, SetTitleOfSelectedPage shifts the carousel index by one into the
        /// submenu list. SelectedPageCommand is re-raised so bindings fetch a fresh command.
        /// Switching back to true copies HasChanges into IsDirty for every configuration step of
        /// the singleton.
        /// </summary>
        public bool ShowOverViewMenu
        {
            get
            {
                return showOverViewMenu;
            }
            set
            {
                if (showOverViewMenu == value)
                {
                    return;
                }

                showOverViewMenu = value;

                RaisePropertyChanged("SelectedPageCommand");

                RaisePropertyChanged(nameof(ShowOverViewMenu));

                if (showOverViewMenu)
                {
                    foreach (ConfigurationStep step in ParameterConfigurationSingleton.GetInstance().ConfigurationSteps)
                    {
                        RaisePropertyChanged("HasChanges");
                        step.IsDirty = step.HasChanges;
                    }
                }
            }
        }

        /// <summary>
        /// Every get creates a new Command bound to OnIndicatorPageSelected.
        /// </summary>
        public Command<int> SelectedPageCommand
        {
            get
            {
                return new Command<int>(OnIndicatorPageSelected);
            }
        }

        #endregion Properties


        #region Private Members

        private readonly IGenericParametersProvider _genericParameterProvider;
        private zennetraPopupProgressPage _progressDialog;
        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// The null check means the menu is created, filled and given its breadcrumb handler only
        /// once. Calling this again cannot attach a second BreadcrumbTapped subscription.
        /// </summary>
        private void InitSlideMenuView()
        {
            if (HamburgerSlideMenu == null)
            {
                HamburgerSlideMenu = new HamburgerSlideMenu();

                // Menu titles are the keys of the same dictionary whose values become the carousel
                // pages.
                var menuTitles = new List<DeviceParameterMenuDto>(_genericParameterProvider
                    .GetParameterMenus().Keys);

                MenuSource = HamburgerSlideMenu.GetMenuSource(menuTitles);

                HamburgerSlideMenu.InflateMenu(MenuSource, 2);

                HamburgerSlideMenu.BreadcrumbTapped += BreadcrumbTappedEvent;
            }
        }

        private void BreadcrumbTappedEvent(object sender, EventArgs eventArgs)
        {
            zennetraBreadcrumbPopup.GetInstance().ShowPopUp();
        }

        private void InitCarouselPages()
        {
            CarouselPages = GetCarouselPages();
        }

        private void LoadOverviewView()
        {
            // Builds the overview under the provider class's static lock, so it is serialized with
            // any other code that takes that lock.
            lock (GenericParametersProvider._lockObject)
            {
                OverviewStackLayout = new ScrollView();
                OverviewStackLayout.Content = _genericParameterProvider.GetOverviewView();
            }
        }

        /// <summary>
        /// The wait cursor is not hidden here. It is hidden in StartedWritingParameterValues,
        /// StartedReadingParameterValues, the finish callbacks or OnErrorOcurred once the provider
        /// reports back. The provider call runs on the thread pool so the UI thread stays free.
        /// </summary>
        public async void OnWriteToDeviceClicked()
        {
            await ShowWaitCursor();

            await Task.Run(() =>
            {
                _genericParameterProvider.WriteParameterValues(this, false);
            });
        }

        /// <summary>
        /// Used both for the user's read action and as the automatic re-read after a write or an
        /// error. The wait popup is hidden by the provider's later callbacks.
        /// </summary>
        public async void OnReadFromDeviceClicked()
        {
            await ShowWaitCursor();

            await Task.Run(() =>
            {
                _genericParameterProvider.ReadParameterValues(this);
            });
        }

        #endregion Public Methods


        #region Private Methods

        /// <summary>
        /// Creates one ContentView per menu entry, in the dictionary's enumeration order.
        /// UpdateCarouselPages later matches pages to menu values by that same position.
        /// </summary>
        private List<ContentView> GetCarouselPages()
        {
            var parametersMenu = _genericParameterProvider.GetParameterMenus();

            var carouselList = new List<ContentView>();

            foreach (var parameterMenu in parametersMenu)
            {
                carouselList.Add(new ContentView { Content = parameterMenu.Value });
            }

            return carouselList;
        }

        /// <summary>
        /// Swaps in fresh menu views by position, so page i gets the i-th value. For example, with
        /// 3 pages and 3 menus, pages 0 to 2 each receive new content. If the provider returns null
        /// or fewer values than there are pages, the exception is caught and logged. In that case
        /// the overview rebuild and the UI refresh are both skipped.
        /// </summary>
        private void UpdateCarouselPages()
        {
            try
            {
                var values = _genericParameterProvider.GetParameterMenus()?.Values;

                for (int index = 0; index < CarouselPages.Count; index++)
                {
                    CarouselPages[index].Content = values.ElementAt(index);
                }

                LoadOverviewView();

                GenericParameterizationPage.RefereshUIDelegate.Invoke();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Closes the menu list before updating the title for the page the indicator selected.
        /// </summary>
        private void OnIndicatorPageSelected(int index)
        {
            ShowMenuItems = false;

            SetTitleOfSelectedPage(index);
        }

        /// <summary>
        /// The submenu is looked up by the localized Parameterization title. With the overview
        /// shown, carousel index 2 maps to submenu 2; with it hidden, index 2 maps to submenu 3. A
        /// missing menu or an out-of-range index throws here.
        /// </summary>
        public void SetTitleOfSelectedPage(int selectedPageIndex)
        {
            if (ShowOverViewMenu == true)
            {
                // Setting page title
                PageTitle = MenuSource.Find(x => x.Title.Equals(cmnLocalization.pvrResource.TxtParameterization))
                    .SubMenus[selectedPageIndex].Title;

                /// Setting slide menu and breadcrumb title
                HamburgerSlideMenu.SetSelectedSubMenu(selectedPageIndex,
                    cmnLocalization.pvrResource.TxtParameterization);
            }
            else
            {
                // Setting page title
                PageTitle = MenuSource.Find(x => x.Title.Equals(cmnLocalization.pvrResource.TxtParameterization))
                    .SubMenus[selectedPageIndex + 1].Title;

                /// Setting slide menu and breadcrumb title
                HamburgerSlideMenu.SetSelectedSubMenu(selectedPageIndex + 1,
                    cmnLocalization.pvrResource.TxtParameterization);
            }
        }

        /// <summary>
        /// The dialog is kept in _progressDialog so OnProgressUpdated can forward progress to it,
        /// and its Cancel button is wired to OnCancleButtonClicked.
        /// </summary>
        private async void ShowWriteProgressDialog()
        {
            _progressDialog = new zennetraPopupProgressPage("", cmnLocalization.pvrResource.DlgWriteToDeviceMessage, cmnLocalization.pvrResource.CmnDlgCancel);
            _progressDialog.OnActionButtonClicked += OnCancleButtonClicked;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_progressDialog, true);
        }

        private async void ShowReadParametersDialog()
        {
            _progressDialog = new zennetraPopupProgressPage("", cmnLocalization.pvrResource.DlgReadFromDevice, cmnLocalization.pvrResource.CmnDlgCancel);
            _progressDialog.OnActionButtonClicked += OnCancleButtonClicked;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_progressDialog, true);
        }

        /// <summary>
        /// Disposes the provider, then pops the top popup only if one is open, which avoids popping
        /// an empty stack.
        /// </summary>
        async void OnCancleButtonClicked(object sender, EventArgs e)
        {
            _genericParameterProvider.Dispose();

            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }
        }

        /// <summary>
        /// Provider callbacks can arrive on the background thread started by
        /// OnReadFromDeviceClicked, so the popup work is posted to the main thread. The log line
        /// runs at once, before that posted work.
        /// </summary>
        public void StartedReadingParameterValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();

                ShowReadParametersDialog();
            });
            Console.WriteLine("Started reading parameter values");
        }

        public void StartedWritingParameterValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();

                ShowWriteProgressDialog();
            });
            Console.WriteLine("StartedWritingParameterValues:: started writing parameter values");
        }

        /// <summary>
        /// The popup stack is checked only after the pages are refreshed. If the read progress
        /// dialog is still open, it is closed and the view resets to the overview with the first
        /// page's title. If it was already closed, for example by Cancel, the title and overview
        /// state are left alone. The span is updated either way.
        /// </summary>
        public void FinishedReadingParameterValues(string isFor, List<POC_Area.PageModels.CockpitProcessValuePage.ProcessParameterModel> processParameterModels)
        {
            Device.BeginInvokeOnMainThread(async () =>
                {
                    await HideWaitPopup();

                    UpdateCarouselPages();

                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);

                        ShowOverViewMenu = true;
                        SetTitleOfSelectedPage(0);
                    }

                    SlideMenu.UpdateSpanValue();
                });
        }

        /// <summary>
        /// A completed write always goes through CancelPopup as a success, which shows the success
        /// toast and then re-reads.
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
        /// Pops the top popup, normally the progress dialog. The success toast is replaced by a
        /// failure toast when isSuccess is false. The 2500 ms delay keeps the toast visible before
        /// the overview is restored and a fresh read starts, so the screen then shows the values
        /// the device holds.
        /// </summary>
        private async void CancelPopup(bool showSuccessPopup, bool isSuccess)
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }

            if (showSuccessPopup)
            {
                var toastPopup = new zennetraPopupToastPage(cmnLocalization.pvrResource.DlgWriteToDeviceSuccess, ToastPopupIcon.Ok);

                if (!isSuccess)
                {
                    toastPopup = new zennetraPopupToastPage(cmnLocalization.pvrResource.DlgWriteToDeviceFailure,
                        ToastPopupIcon.Error);
                }


                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(toastPopup, true);

            }
            GenericParameterizationPage.RefereshUIDelegate.Invoke();

            await Task.Delay(2500);
            if (!ShowOverViewMenu)
            {
                ShowOverViewMenu = true;
            }

            OnReadFromDeviceClicked();
        }

        /// <summary>
        /// Progress that arrives before any dialog has been created is ignored by the
        /// null-conditional call.
        /// </summary>
        public void OnProgressUpdated(int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _progressDialog?.SetProgress(progress);
            });
        }

        /// <summary>
        /// Removing the handler before adding it keeps repeated clicks from stacking several
        /// subscriptions on the shared export helper.
        /// </summary>
        public void ExportLRPFilesClicked()
        {
            ParameterFileExportHelper.Instance.OnLRPFileExportErrorOccuredHandler -= OnLRPExportErrorOcurred;
            ParameterFileExportHelper.Instance.OnLRPFileExportErrorOccuredHandler += OnLRPExportErrorOcurred;

            ParameterFileExportHelper.Instance.ExportLRP();
        }

        /// <summary>
        /// Only SingleDataEventArgs is handled. A Data value that is not ErrorCodes becomes null
        /// through the as cast, and OnErrorOcurred then only closes popups.
        /// </summary>
        public void OnLRPExportErrorOcurred(object sender, EventArgs e)
        {
            if (e is SingleDataEventArgs dataEventArgs)
            {
                OnErrorOcurred(dataEventArgs.Data as ErrorCodes);
            }
        }

        /// <summary>
        /// Every open popup is closed before the error is shown. Code 1 shows a nothing-to-write
        /// toast and code 3 shows the error's own message as a toast; neither re-reads. For any
        /// other code, a block parameterization error gets an OK-only alert followed by a re-read.
        /// Otherwise an OK/Cancel alert is shown, and the device is re-read only if OK returns
        /// true.
        /// </summary>
        public async void OnErrorOcurred(ErrorCodes error)
        {
            await HideWaitPopup();

            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            }

            if (error != null)
            {
                if (error.ErrorCode == 1)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var toast = new zennetraPopupToastPage(cmnLocalization.pvrResource.dlgNothingToWriteError,
                            ToastPopupIcon.Error);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(toast, true);
                    });
                    return;
                }

                else if (error.ErrorCode == 3)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        zennetraPopupToastPage toast = new zennetraPopupToastPage(error.ErroMessage,
                            ToastPopupIcon.Error);
                       await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(toast, true);
                    });
                    return;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                           if (error.IsBlockParameterizationError)
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                cmnLocalization.pvrResource.DlgErrorHeading,
                                cmnLocalization.pvrResource.DlgWriteError + " " + error.ErroMessage,
                                cmnLocalization.pvrResource.CmnDlgOK);
                            OnReadFromDeviceClicked();
                        }
                        else if (await Application.Current.MainPage.DisplayAlert(
                            cmnLocalization.pvrResource.DlgErrorHeading,
                            cmnLocalization.pvrResource.DlgWriteError + " " + error.ErroMessage,
                            cmnLocalization.pvrResource.CmnDlgOK,
                            cmnLocalization.pvrResource.CmnDlgCancel))
                        {
                            OnReadFromDeviceClicked();
                        }
                    });
                }
            }
        }

        #endregion Private Methods


        public void NavigateBackToMasterOverview()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        public void NavigateBackToCockpit()
        {
            NavigateToSpecificPage(CurrentPage, 3);
        }

        public void NavigateToHelpScreen()
        {
            CoreMethods.PushPageModel<HelpPageModel>(true);
        }

        public void NavigateToBTAdapterScreen()
        {
            NavigateToSpecificPage(CurrentPage, 1);
        }

        public async void OnDeviceInfoClicked()
        {
            // Removes DeviceInfoPageModel from navigation before pushing it again with the string
            // argument "true".
            CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>();
            await CoreMethods.PushPageModel<DeviceInfoPageModel>("true");
        }
        public async void NavigateToRecordingData()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>();
            await
                CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>("true");
        }

        public async void NavigateToRecordingSettings()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>();
            await
                CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>("true");
        }


        #region PageModel Lifecycle

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Subscribes on appearing and unsubscribes on disappearing, so disconnection popups
            // appear only while this page is visible.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;

            base.ViewIsAppearing(sender, e);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // The export error handler is also detached here, so export errors raised after
            // leaving the page do not reach this model.
            ParameterFileExportHelper.Instance.OnLRPFileExportErrorOccuredHandler -= OnLRPExportErrorOcurred;
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;

            base.ViewIsDisappearing(sender, e);
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        #endregion PageModel Lifecycle
    }
}
