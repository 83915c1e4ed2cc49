/*
 * A popup page lets the user choose a port to go to. It lists a master entry, an adapter entry and
 * the available devices from a model. GetInstance builds a new page whenever a model is passed and
 * otherwise returns the last one built. ShowPopUp clears the popup stack, marks the entry for
 * App.SelectedPortNumber and pushes the page. Tapping a row stores its PortNo as a string, and OK
 * raises OKButtonTapped only when that port differs from the current one.
 */
using DrateMex.Classes.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;
using DrateMex.POC_Area.Classes.IoTCoreClasses.Models;
using DrateMex.Controls.HamburgerSlideMenu;

namespace DrateMex.Controls.Popup.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class zennetraBreadcrumbPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// singleton instance for this class
        /// </summary>
        private static zennetraBreadcrumbPopup _instance;

        /// <summary>
        /// Get singleton instance for this class
        /// </summary>
        public static zennetraBreadcrumbPopup GetInstance(MasterOverviewModel bindingContext = null)
        {
            // A non-null model always replaces the cached page; passing null returns the last page
            // built, or null if none has been built.
            if (bindingContext != null)
            {
                if (_instance != null)
                    _instance = null;

                _instance = new zennetraBreadcrumbPopup(bindingContext);
            }

            return _instance;
        }

        private List<MasterOverviewTile> portList;
        public List<MasterOverviewTile> PortList
        {
            get => portList;
            set
            {
                // Assigning the same list reference again raises no change notification.
                if (object.Equals(PortList, value))
                    return;

                portList = value;
                OnPropertyChanged(nameof(PortList));
            }
        }

        private string selectedPort;
        private string SelectedPort
        {
            get => selectedPort;
            set
            {
                if (String.Equals(selectedPort, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedPort = value;
                OnPropertyChanged(nameof(SelectedPort));
            }
        }

        public zennetraBreadcrumbPopup(MasterOverviewModel bindingContext)
        {
            InitializeComponent();
            BindingContext = bindingContext;
            // Init must run before AssignListValue, because Init creates PortList and
            // AssignListValue appends to it.
            Init();
            AssignListValue(bindingContext);
        }

        void AssignListValue(MasterOverviewModel bindingContext)
        {
            if (bindingContext != null)
            {
                // Only tiles with IsDeviceAvailable are appended after the two fixed entries, so a
                // model with no available device still yields a two-row list.
                PortList.AddRange(bindingContext.PortList.Where(a => a.IsDeviceAvailable));
            }

            ListOfPorts.ItemsSource = PortList;
        }

        private void Init()
        {
            PosLabelControl.Text = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgOK;
            NegLabelControl.Text = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel;
            GoToTextLabel.Text = "Go to";

            // The master row uses PortNo -1 and the adapter row uses 0. The adapter row's tag is
            // the host name's first space-separated word, and its article number is the second
            // word with parentheses turned into spaces, so "Host (123)" gives "Host" and " 123 ".
            PortList = new List<MasterOverviewTile>();
            //for master
            PortList.Add(new MasterOverviewTile()
            {
                ApplicationTag = DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtMasterOverview,
                PortNo = -1
            });

            //for Adapter
            PortList.Add(new MasterOverviewTile()
            {
                ApplicationTag = HamburgerSlideMenu.HamburgerSlideMenu.ALMasterHostName.Split(' ')[0],
                PortNo = 0,
                ArticleNumber = HamburgerSlideMenu.HamburgerSlideMenu.ALMasterHostName.Split(' ')[1].Replace('(', ' ').Replace(')', ' ')
            });
        }

        private void PosTappedCommand(object sender, EventArgs e)
        {
            // SelectedPort always holds a PortNo written with ToString, so it parses back to an
            // int; the new port travels as the first argument of the event args.
            if (Int32.Parse(SelectedPort) != App.SelectedPortNumber.Value)
            {
                OnOKButtonTapped(new ParameterValueChangedEventArgs(SelectedPort, string.Empty, string.Empty));
            }

            _ = PopupNavigation.Instance.PopAllAsync();
        }

        private void NegTappedCommand(object sender, EventArgs e)
        {
            _ = PopupNavigation.Instance.PopAllAsync();
        }

        /// <summary>
        /// Show Pop Up in Popup Stack
        /// </summary>
        public async void ShowPopUp()
        {
            try
            {
                // Any popup already showing is closed first, so this page ends up alone on the
                // stack.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }

                PortList.ForEach(a =>
                {
                    a.IsCurrentSelectedPort = false;
                });

                // If no row has the current port number, every row stays unmarked.
                var currentPort = PortList.Where(a => a.PortNo == App.SelectedPortNumber.Value).FirstOrDefault();
                if (currentPort != null)
                {
                    currentPort.IsCurrentSelectedPort = true;
                }
                // Seeding SelectedPort with the current port means that OK pressed without tapping
                // a row raises no event.
                SelectedPort = App.SelectedPortNumber.Value.ToString();
                await PopupNavigation.Instance.PushAsync(this);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void ListOfPorts_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing every flag first keeps at most one row marked as current.
            PortList.ForEach(a =>
            {
                a.IsCurrentSelectedPort = false;
            });
            (e.SelectedItem as MasterOverviewTile).IsCurrentSelectedPort = true;
            SelectedPort = (e.SelectedItem as MasterOverviewTile).PortNo.ToString();
        }

        public event EventHandler OKButtonTapped;
        protected void OnOKButtonTapped(EventArgs e)
        {
            // The event fires only if a handler is attached; otherwise the selection is dropped.
            OKButtonTapped?.Invoke(this, e);
        }
    }
}
