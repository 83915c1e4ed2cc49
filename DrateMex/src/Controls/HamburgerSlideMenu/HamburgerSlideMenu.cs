/*
 * The slide menu of the device pages. GetMenuSource builds the entries for a device ("mvq_101",
 * "tcc_231", "o5d_080" or "other") and a menu type (the screen it is shown on); InflateMenu lays
 * them out with the icon row of that screen, a breadcrumb and a disconnect entry. Taps come back as
 * events: MenuTapped and IconHolderTapped with the key, SubMenuTapped with the title and index of a
 * carousel page. The page shown last registers itself in UpdateSelectedMenuDelegate, through which
 * carousel pages mark the sub menu of their position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateMex.Controls.HamburgerSlideMenu.Models;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Resources.Localization.cmnLocalization;
using Xamarin.Forms;
using Menu = DrateMex.Controls.HamburgerSlideMenu.Models.Menu;

namespace DrateMex.Controls.HamburgerSlideMenu
{
    public delegate void UpdateSelectedMenu(int position, string menuTitle);

    public partial class HamburgerSlideMenu : SlideMenuView
    {
        public const string MasterOverview = "master_overview";
        public const string Cockpit = "cockpit";
        public const string Parameterization = "parameterization";
        public const string Simulation = "simulation";
        public const string DeviceInfo = "device_info";
        public const string AdapterInfo = "adapter_info";
        public const string ManagePassword = "manage_password";
        public const string UpdateAdapter = "update_adapter";
        public const string RecordingSettings = "recording_settings";
        public const string RecordingData = "recording_data";
        public const string Blob = "blob";

        public static UpdateSelectedMenu UpdateSelectedMenuDelegate;
        public static int ParameterizationSelectedMenu;
        public static string SensorAppTag = string.Empty;
        public static string ALMasterHostName = string.Empty;

        private readonly Dictionary<string, Label> _menuLabels = new Dictionary<string, Label>();
        private List<Menu> _menus = new List<Menu>();
        private Label _breadcrumb;

        public event EventHandler CloseIconTapped;
        public event EventHandler MenuTapped;
        public event EventHandler SubMenuTapped;
        public event EventHandler IconHolderTapped;
        public event EventHandler DisconnectTapped;
        public event EventHandler BreadcrumbTapped;

        public HamburgerSlideMenu()
        {
            UpdateSelectedMenuDelegate = (position, menuTitle) => SetSelectedSubMenu(position, menuTitle);
        }

        public List<Menu> GetMenuSource(string deviceId, int menuType)
        {
            string[] keys;
            switch (menuType)
            {
                case 6:
                case 7:
                    keys = new[] { Cockpit, AdapterInfo, DeviceInfo, RecordingSettings, RecordingData };
                    break;
                case (int)HamMenutype.DataWithPwMenu:
                case 11:
                    keys = new[] { MasterOverview, AdapterInfo, ManagePassword, UpdateAdapter, RecordingSettings, RecordingData };
                    break;
                case 12:
                    keys = new[] { MasterOverview, RecordingSettings, RecordingData };
                    break;
                default:
                    keys = new[] { MasterOverview, Cockpit, Parameterization, Simulation, DeviceInfo, RecordingSettings, RecordingData, Blob };
                    break;
            }

            var menus = new List<Menu>();
            foreach (var key in keys)
            {
                if ((key == Simulation && deviceId != "tcc_231") || (key == Blob && deviceId == "o5d_080"))
                {
                    continue;
                }
                var menu = CreateMenu(key);
                if (key == Cockpit)
                {
                    menu.SubMenus = CreateSubMenus(GetCockpitPages(deviceId, menuType));
                }
                else if (key == Parameterization)
                {
                    menu.SubMenus = CreateSubMenus(GetParameterizationPages(deviceId));
                }
                menus.Add(menu);
            }
            return menus;
        }

        public void InflateMenu(List<Menu> menuSource, int menuType)
        {
            _menus = menuSource ?? new List<Menu>();
            _menuLabels.Clear();

            var closeIcon = new Image { Source = "close.png", HorizontalOptions = LayoutOptions.End, AutomationId = "close" };
            AddTap(closeIcon, () => CloseIconTapped?.Invoke(this, EventArgs.Empty));

            _breadcrumb = new Label { AutomationId = "breadcrumb" };
            AddTap(_breadcrumb, () => BreadcrumbTapped?.Invoke(this, EventArgs.Empty));

            var icons = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var icon in GetIconHolders(menuType))
            {
                var image = new Image { Source = icon.Id, Style = icon.StyleForIcon, HeightRequest = icon.HeightRequest, WidthRequest = icon.WidthRequest, AutomationId = icon.Id };
                AddTap(image, () => IconHolderTapped?.Invoke(this, new HamburgerEventArgs<string>(icon.Id)));
                icons.Children.Add(image);
            }

            var list = new StackLayout();
            foreach (var menu in _menus)
            {
                var menuLabel = new Label { Text = menu.Title, AutomationId = menu.Id };
                AddTap(menuLabel, () => MenuTapped?.Invoke(this, new HamburgerEventArgs<string>(menu.Id)));
                list.Children.Add(menuLabel);
                _menuLabels[menu.Id] = menuLabel;

                foreach (var subMenu in menu.SubMenus)
                {
                    var subMenuLabel = new Label { Text = subMenu.Title, Margin = new Thickness(16, 0, 0, 0), AutomationId = menu.Id + "/" + subMenu.Index };
                    AddTap(subMenuLabel, () => OnSubMenuTapped(menu, subMenu));
                    list.Children.Add(subMenuLabel);
                }
            }

            var disconnect = new Label { Text = pvrResource.TxtDisconnect, AutomationId = "disconnect" };
            AddTap(disconnect, () => DisconnectTapped?.Invoke(this, EventArgs.Empty));

            Content = new StackLayout
            {
                Children = { closeIcon, _breadcrumb, icons, new ScrollView { Content = list }, disconnect }
            };
            UpdateSpanValue();
        }

        /// <summary>
        /// Marks the entry with this title as the current screen.
        /// </summary>
        public void SetSelectedMenu(string menuTitle)
        {
            foreach (var menu in _menus)
            {
                menu.IsSelected = menu.Title == menuTitle;
                foreach (var subMenu in menu.SubMenus)
                {
                    subMenu.IsSelected = false;
                }
                if (_menuLabels.TryGetValue(menu.Id, out var label))
                {
                    label.FontAttributes = menu.IsSelected ? FontAttributes.Bold : FontAttributes.None;
                }
            }
            UpdateSpanValue();
        }

        /// <summary>
        /// Marks the carousel page at position of the entry with this title as the current screen;
        /// gives that sub menu, or null when the entry has no page there.
        /// </summary>
        public MenuItemModel SetSelectedSubMenu(int position, string menuTitle)
        {
            SetSelectedMenu(menuTitle);
            var subMenu = _menus.FirstOrDefault(x => x.Title == menuTitle)?.SubMenus.FirstOrDefault(x => x.Index == position);
            if (subMenu != null)
            {
                subMenu.IsSelected = true;
            }
            UpdateSpanValue();
            return subMenu;
        }

        /// <summary>
        /// Writes the breadcrumb: the sensor's tag, the current entry and its current page.
        /// </summary>
        public void UpdateSpanValue()
        {
            if (_breadcrumb == null)
            {
                return;
            }
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(SensorAppTag))
            {
                parts.Add(SensorAppTag);
            }
            var menu = _menus.FirstOrDefault(x => x.IsSelected);
            if (menu != null)
            {
                parts.Add(menu.Title);
                var subMenu = menu.SubMenus.FirstOrDefault(x => x.IsSelected);
                if (subMenu != null)
                {
                    parts.Add(subMenu.Title);
                }
            }
            _breadcrumb.Text = string.Join(" > ", parts);
        }

        private void OnSubMenuTapped(Menu menu, MenuItemModel subMenu)
        {
            if (menu.Id == Parameterization)
            {
                ParameterizationSelectedMenu = subMenu.Index;
            }
            SubMenuTapped?.Invoke(this, new HamburgerEventArgs<KeyValuePair<string, int>>(new KeyValuePair<string, int>(subMenu.Title, subMenu.Index)));
        }

        private static void AddTap(View view, Action action)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(action) });
        }

        private static Menu CreateMenu(string key)
        {
            return new Menu { Id = key, Title = GetTitle(key) };
        }

        private static List<MenuItemModel> CreateSubMenus(IEnumerable<string> titles)
        {
            return titles.Select((title, index) => new MenuItemModel { Title = title, Index = index }).ToList();
        }

        private static string GetTitle(string key)
        {
            switch (key)
            {
                case MasterOverview: return pvrResource.TxtMasterOverview;
                case Cockpit: return pvrResource.TxtCockpit;
                case Parameterization: return pvrResource.TxtParameterization;
                case Simulation: return pvrResource.TxtSimulation;
                case DeviceInfo: return pvrResource.TxtDeviceInfo;
                case AdapterInfo: return pvrResource.DlgAdapterInformation;
                case ManagePassword: return pvrResource.LblManagePassword;
                case UpdateAdapter: return pvrResource.LblUpdateAdapter;
                case RecordingSettings: return pvrResource.DlgPlugRecordingTitle;
                case RecordingData: return pvrResource.DlgRecordedData;
                default: return pvrResource.TxtFileTransferOrBlob;
            }
        }

        private static IEnumerable<string> GetCockpitPages(string deviceId, int menuType)
        {
            if (menuType == 7 || deviceId == "o5d_080")
            {
                return new[] { pvrResource.TxtCockpitMenuProcessValues, pvrResource.TxtCockpitMenuEvents };
            }
            if (deviceId == "other")
            {
                return new string[0];
            }
            return new[] { pvrResource.TxtCockpitMenuProcessValues, pvrResource.TxtCockpitMenuEvents, pvrResource.TxtCockpitMenuDiagnosis };
        }

        private static IEnumerable<string> GetParameterizationPages(string deviceId)
        {
            switch (deviceId)
            {
                case "mvq_101":
                    return new[]
                    {
                        pvrResource.TxtParameterizationOverview, pvrResource.TxtParameterIdentification,
                        pvrResource.TxtParameterSSC1Open, pvrResource.TxtParameterSSC2Close, pvrResource.TxtParameterSSC3Seat,
                        pvrResource.TxtParameterOffset, pvrResource.TxtParameterTimeDefinition, pvrResource.TxtParameterSetup,
                        pvrResource.TxtDiagnosis
                    };
                case "tcc_231":
                    return new[]
                    {
                        pvrResource.TxtParameterizationOverview, pvrResource.TxtParameterIdentification,
                        pvrResource.TxtOutputConfiguration, pvrResource.TxtParameterSetup, pvrResource.TxtDiagnosis
                    };
                default:
                    return new string[0];
            }
        }

        private static IEnumerable<IconHolder> GetIconHolders(int menuType)
        {
            switch (menuType)
            {
                case 1:
                    return new[] { new IconHolder { Id = "read_from_device.png" }, new IconHolder { Id = "help" } };
                case 2:
                    return new[] { new IconHolder { Id = "read_from_device.png" }, new IconHolder { Id = "write_from_device.png" }, new IconHolder { Id = "export.png" } };
                case 4:
                    return new[] { new IconHolder { Id = "read_from_device.png" }, new IconHolder { Id = "write_from_device.png" } };
                default:
                    return new IconHolder[0];
            }
        }
    }
}
