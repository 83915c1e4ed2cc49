/*
 * Builds the Xamarin.Forms views for a device parameterization screen from a DeviceDto template
 * and raw parameter values read from the device, and keeps those views in step as values change.
 * Init runs the pipeline: raw exchange values are decoded into device parameters and edit entries
 * through the IODD parameter service, menu-condition ids are collected, edit entries are attached
 * to referenced parameters, one grid is built per parameter menu, and simulation parameters are
 * prepared. SetDeviceDto and InitDeviceDetails must run before Init, because its steps read
 * _deviceDto and the vendor, device and product ids. When a parameter listed as a menu condition
 * changes, a background handler caches dirty values, reruns Init under
 * TemplateParametersProvider.ParameterReadLock and raises UpdateViewEventHandler. Validation after
 * each change refills ErroneousParameters and toggles the warning icon, while the overview,
 * diagnosis and simulation views are built on demand by their own Load methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.GenericParameterization.Models.JSONTemplate;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.Utility;
using DrateMex.PageModels.MultiAdapter;
using DrateMex.Resources.Localization;
using DrateMex.Services.TemplateParameters.UIComponentProvider;
using Plugin.CrossLogger;
using Plugin.CrossBluetooth;
using Xamarin.Forms;

namespace DrateMex.Services.TemplateParameters
{
    /// <summary>
    /// Holds per-device state across calls. The public collections are get-only and are cleared and
    /// refilled in place, so a caller that keeps a reference sees each rebuild's contents rather
    /// than a stale copy.
    /// </summary>
    public class TemplateParametersProviderHelper : ITemplateParametersProviderHelper
    {
        #region Variable Declaration

        /// <summary>
        /// Decodes raw values into device parameters and builds edit entries and IODD menus. A null
        /// service is tolerated by GetDeviceParameterEditEntries and StoreTheMenuConditions, which
        /// then only log and leave their lists empty.
        /// </summary>
        private readonly IServiceIoddParameters _serviceIoddParameters;
        /// <summary>
        /// Supplies the description, product family and product name shown as device info rows in
        /// the identification menu.
        /// </summary>
        private readonly IServiceIoddInfo _serviceIoddInfo;
        /// <summary>
        /// Factory for every grid, stack, scroll view, control and overview tile this class
        /// produces; the class itself never constructs parameter controls directly.
        /// </summary>
        private readonly ITemplateUIComponentProvider _uiBuilder;
        /// <summary>
        /// Supplies a fresh list of exchange dtos when a menu-condition change forces the whole
        /// parameter tree to be rebuilt.
        /// </summary>
        private readonly IParameterConfigurationSingleton _parameterConfigurationSingleton;
        private readonly ICrossLogger _crossLogger;
        /// <summary>
        /// Menu ids are compared with a case-sensitive Equals against ParameterMenuDto.Id to pick
        /// out the identification, diagnosis and simulation menus.
        /// </summary>
        private const string IDENTIFICATION_MENU_ID = "identification";
        private const string DIAGNOSIS_MENU_ID = "diagnosis";
        private const string SIMULATION_MENU_ID = "simulation";
        /// <summary>
        /// Last built diagnosis and simulation grids; each is set to null when a rebuild leaves its
        /// grid without children.
        /// </summary>
        private Grid _diagnosisView;
        private Grid _simulationView;
        /// <summary>
        /// Set only by InitDeviceDetails and passed to every IODD service call; they stay null
        /// until that method runs.
        /// </summary>
        private string _vendorId, _deviceId, _productId, _locale;
        /// <summary>
        /// Template being rendered, set by SetDeviceDto. Traversal mutates it in place, for example
        /// by appending condition parameters to menus, so changes persist across rebuilds of the
        /// same instance.
        /// </summary>
        private DeviceDto _deviceDto;
        /// <summary>
        /// Snapshot of dirty parameters taken before a rebuild; GetValue reads it so rebuilt
        /// controls show the user's pending values instead of device values. It is cleared once the
        /// rebuild has raised its update event.
        /// </summary>
        public List<ParameterDto> CachedParameterDtos { get; } = new List<ParameterDto>();
        /// <summary>
        /// Refilled from scratch by each CheckValidations; holds only data models that failed
        /// validation and carry a ParameterMenuId.
        /// </summary>
        public List<ReferencedDataModel> ErroneousParameters { get; } = new List<ReferencedDataModel>();
        /// <summary>
        /// Edit entries built from the decoded device parameters; several lookups match an entry to
        /// a parameter by comparing DeviceParameter.Parameter with the data model's ParameterName.
        /// </summary>
        public List<DeviceParameterEditEntryDto> DeviceParameterEdits { get; } = new List<DeviceParameterEditEntryDto>();
        public List<DeviceParameterDto> DeviceParameters { get; } = new List<DeviceParameterDto>();
        /// <summary>
        /// Exchange dtos used for sensor-sourced device info rows. They are appended to the fresh
        /// exchange list on a rebuild and read by GetDeviceInfoParameterValue.
        /// </summary>
        public List<DeviceParameterExchangeDto> DeviceInfoCachedExchangeDtos { get; } = new List<DeviceParameterExchangeDto>();
        /// <summary>
        /// Device info parameters (V_DeviceId and V_ProductName only) flagged for the
        /// identification overview tile; LoadTheOverviewMenu appends them to that tile.
        /// </summary>
        public List<ParameterDto> DeviceInfoParameters { get; } = new List<ParameterDto>();
        /// <summary>
        /// Maps each parameter menu to its built grid; a menu is present only if its grid received
        /// at least one child.
        /// </summary>
        public Dictionary<ParameterMenuDto, View> ParametersMenuDictionary { get; } = new Dictionary<ParameterMenuDto, View>();
        /// <summary>
        /// Parameter ids whose value change triggers a full rebuild in
        /// ReferencedDataModel_ParameterValueChanged.
        /// </summary>
        public List<string> MenuCondtionParameters { get; } = new List<string>();

        /// <summary>
        /// Replaced by each LoadTheOverviewMenu call and set to null by Clean.
        /// </summary>
        private StackLayout _overviewView = new StackLayout();
        /// <summary>
        /// Needed by ShowWarningIconOnUI; until SetTemplateProvider supplies it, validation never
        /// updates the warning icon.
        /// </summary>
        private ITemplateParametersProvider _templateParametersProvider;

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores dependencies; no device state exists until InitDeviceDetails and
        /// SetDeviceDto are called.
        /// </summary>
        public TemplateParametersProviderHelper(ITemplateUIComponentProvider templateUIComponentProvider, IServiceIoddParameters serviceIoddParameters, IServiceIoddInfo serviceIoddInfo, IParameterConfigurationSingleton parameterConfigurationSingleton, ICrossLogger crossLogger)
        {
            _serviceIoddParameters = serviceIoddParameters;
            _serviceIoddInfo = serviceIoddInfo;
            _uiBuilder = templateUIComponentProvider;
            _parameterConfigurationSingleton = parameterConfigurationSingleton;
            _crossLogger = crossLogger;
        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Update View Event
        /// </summary>
        public event EventHandler UpdateViewEventHandler;

        /// <summary>
        /// Button clicked event
        /// </summary>
        public event EventHandler ButtonClickedEventHandler;

        /// <summary>
        /// Initializing the device details
        /// </summary> 
        /// <param name="vendorId">vendor Id</param>
        /// <param name="deviceId">device Id</param>
        /// <param name="productId">product Id</param>
        /// <param name="locale">locale</param>
        public void InitDeviceDetails(string vendorId, string deviceId, string productId, string locale)
        {
            // Values are stored as given without checks; they must be set before Init, because the
            // IODD lookups use them.
            _vendorId = vendorId;
            _deviceId = deviceId;
            _productId = productId;
            _locale = locale;
        }

        /// <summary>
        /// Init device info
        /// </summary>
        /// <param name="exchangeDtos"></param>
        public void Init(List<DeviceParameterExchangeDto> exchangeDtos)
        {

            // Steps run in dependency order: DeviceParameterEdits must be filled before referenced
            // parameters are matched to it by name, and both must be in place before the menu
            // views are built, because building looks up edit entries and referenced data models.
            GetDeviceParameterEditEntries(exchangeDtos);
            StoreTheMenuConditions();
            // Dereferences _deviceDto directly, so Init needs SetDeviceDto to have been called
            // with a non-null template.
            SetDeviceParameterEditDtoInReferencedParameters(_deviceDto.ReferencedParameters);
            CreateParameterMenuViews(exchangeDtos);
            SetupSimulationParameters();
        }

        /// <summary>
        /// Set up the simulation mode parameters
        /// </summary>
        private void SetupSimulationParameters()
        {
            // Simulation parameters get no visible control here. The call below only resolves each
            // data model and stamps its menu position, because a null stack makes
            // AddParameterControlToStack skip rendering.
            if (_deviceDto.HasSimulationMode)
            {
                if (_deviceDto.SimulationMenu.ParameterDtos != null)
                {
                    foreach (var paramter in _deviceDto.SimulationMenu.ParameterDtos)
                    {
                        AddParameterControlToStack(_deviceDto.SimulationMenu, paramter, null);
                        // Drops any pending edit by resetting NewValue to the device's current
                        // value, so the simulation menu starts from the read state.
                        paramter.ReferencedDataModel.NewValue = paramter.ReferencedDataModel.CurrentValue;
                    }
                }
            }
        }

        /// <summary>
        /// Create a list of device parameter edit entry dto from exchange dto to make it helpful for the parameterization
        /// </summary>
        /// <param name="exchangeDtos">Exchange dtos</param>
        /// <returns>Device parameter edit entry Dtos</returns >
        public List<DeviceParameterEditEntryDto> GetDeviceParameterEditEntries(List<DeviceParameterExchangeDto> exchangeDtos)
        {
            // Both lists are cleared first, so repeated calls do not accumulate entries; with null
            // input or a null service the method returns an empty list.
            DeviceParameters.Clear();
            DeviceParameterEdits.Clear();
            if (exchangeDtos != null)
            {
                if (_serviceIoddParameters != null)
                {
                    try
                    {
                        foreach (var exchangeDto in exchangeDtos)
                        {
                            // A decode failure for one parameter index is logged and skipped, so
                            // the remaining indices are still decoded.
                            try
                            {
                                DeviceParameters.AddRange(_serviceIoddParameters.GetParameterByRawValue(exchangeDto.ParamIndex, exchangeDto.HexValue, _vendorId, _deviceId, _productId));
                            }
                            catch (Exception ex)
                            {
                                _crossLogger.Error(ex.Message);
                            }
                        }

                        // Edit entries are built in one call from all decoded parameters; if it
                        // throws, DeviceParameters stays filled while DeviceParameterEdits stays
                        // empty.
                        DeviceParameterEdits.AddRange(_serviceIoddParameters.GetParameterEditEntriesByDeviceAndParameters(_vendorId, _deviceId, _productId, _locale, DeviceParameters, true));
                    }
                    catch (Exception ex)
                    {
                        _crossLogger.Error(ex.Message);
                    }
                }
                else
                {
                    _crossLogger.Debug("Service Iodd parameters is null");
                }
            }
            else
            {
                _crossLogger.Debug("Exchange dtos is null");
            }

            // Returns the live DeviceParameterEdits list, not a copy.
            return DeviceParameterEdits;
        }

        /// <summary>
        /// Creates the parameter menu views which will be helpful in the sliding menu for the parameters
        /// </summary>
        /// <param name="exchangeDtos">Exchange dtos</param>
        public void CreateParameterMenuViews(List<DeviceParameterExchangeDto> exchangeDtos)
        {
            // DeviceInfoParameters and DeviceInfoCachedExchangeDtos are refilled during this
            // rebuild when the identification menu is traversed through
            // AddDeviceInfoParameterControl.
            ParametersMenuDictionary.Clear();
            DeviceInfoParameters.Clear();
            DeviceInfoCachedExchangeDtos.Clear();

            if (_deviceDto != null)
            {
                if (_deviceDto.ParametersMenuDtos != null)
                {
                    foreach (var parameterMenuDto in _deviceDto.ParametersMenuDtos)
                    {
                        // Two-row grid: a menu's custom control goes into row 0, and its parameter
                        // scroll view goes into row 1 or spans both rows (see
                        // AddParametersViewToGrid).
                        var mainGrid = _uiBuilder.GetGridWithTwoEqualRowsOneColumn(parameterMenuDto.Name);
                        TraverseMenu(parameterMenuDto, mainGrid, exchangeDtos: exchangeDtos);

                        // Menus whose traversal put nothing into the grid are left out of the
                        // dictionary.
                        if (mainGrid.Children.Count > 0)
                        {
                            ParametersMenuDictionary.Add(parameterMenuDto, mainGrid);
                        }
                    }
                }
                else
                {
                    _crossLogger.Debug("The parameter menu dtos list is null");
                    return;
                }
            }
            else
            {
                _crossLogger.Debug("Device dto is null");
            }
        }

        /// <summary>
        /// Appends a request-only exchange dto, holding just the index, for each device info
        /// parameter read from the sensor, so the caller's read list also fetches those values.
        /// </summary>
        public void AddDeviceInfoExchangeParameters(ref List<DeviceParameterExchangeDto> parameterWithRawValues)
        {
            if (_deviceDto != null && parameterWithRawValues != null && _deviceDto.DeviceInfoParameters != null)
            {
                foreach (var parameter in _deviceDto.DeviceInfoParameters)
                {
                    if (parameter.ReferencedDataModel.GetValueFromSensor)
                    {
                        parameterWithRawValues.Add(GetExchangeDto(parameter.ReferencedDataModel.Index));
                    }
                }
            }
        }

        /// <summary>
        /// Only ParamIndex is set; HexValue stays at its default until a read fills it.
        /// </summary>
        private DeviceParameterExchangeDto GetExchangeDto(int index)
        {
            return new DeviceParameterExchangeDto()
            {
                ParamIndex = index
            };
        }

        #region Store the Menu Condition

        /// <summary>
        /// Store the menu conditions
        /// </summary>
        public void StoreTheMenuConditions()
        {
            // Combines condition ids found anywhere in the device's IODD menu tree with the ids
            // listed in the template. IODD ids are deduplicated, while template ids are appended
            // without a check.
            MenuCondtionParameters.Clear();

            if (_serviceIoddParameters != null)
            {
                List<DeviceParameterMenuDto> deviceParameterMenus = _serviceIoddParameters.GetMenusByDevice(_vendorId, _deviceId, _productId, _locale);

                TraverseMenu(deviceParameterMenus);
            }

            if (_deviceDto?.MenuCondtionParameters?.Count > 0)
            {
                _deviceDto?.MenuCondtionParameters.ForEach(item =>
                {
                    MenuCondtionParameters.Add(item);
                });
            }

            // Depth-first recursion through MenuReferences; an empty references list ends
            // recursion just as null does, but without logging.
            void TraverseMenu(List<DeviceParameterMenuDto> menusList)
            {
                if (menusList != null)
                {
                    foreach (DeviceParameterMenuDto menu in menusList)
                    {
                        if (menu.MenuConditions != null)
                        {
                            foreach (var deviceParameterMenuCondition in menu.MenuConditions)
                            {
                                if (!MenuCondtionParameters.Contains(deviceParameterMenuCondition.DataId))
                                {
                                    MenuCondtionParameters.Add(deviceParameterMenuCondition.DataId);
                                }
                            }
                        }
                        else
                        {
                            _crossLogger.Debug("Menu conditions of " + menu.Name + " is null");
                        }

                        if (menu.MenuReferences != null)
                        {
                            if (menu.MenuReferences.Count > 0)
                            {
                                TraverseMenu(menu.MenuReferences);
                            }
                        }
                        else
                        {
                            _crossLogger.Debug("Menu conditions of " + menu.Name + " is null");
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Set the device parameter edit Dto in referenced parameters
        /// </summary>
        /// <param name="referencedParameters">List of referenced parameters</param>
        public void SetDeviceParameterEditDtoInReferencedParameters(List<ParameterDto> referencedParameters)
        {
            // Returns the first edit entry whose parameter name equals the data model's
            // ParameterName, or null when there is none; with two matching entries, the earlier
            // one in DeviceParameterEdits wins.
            DeviceParameterEditEntryDto GetEditEntry(ParameterDto parameterDto)
            {
                DeviceParameterEditEntryDto deviceParameterEditEntryDto = null;

                if (parameterDto != null)
                {
                    var deviceParameterEditEntryDtos = DeviceParameterEdits.FindAll(x => x.DeviceParameter.Parameter.Equals(parameterDto.ReferencedDataModel.ParameterName));
                    if (deviceParameterEditEntryDtos.Count > 0)
                    {
                        deviceParameterEditEntryDto = deviceParameterEditEntryDtos.First();
                    }
                }
                else
                {
                    _crossLogger.Debug("Parameter dto is not initialized properly");
                }

                return deviceParameterEditEntryDto;
            }

            // Each referenced parameter's DeviceParameterDto is overwritten, set to null when
            // nothing matches, so an entry from a previous Init does not survive a rebuild.
            if (referencedParameters != null)
            {
                foreach (var parameter in referencedParameters)
                {
                    if (parameter != null)
                    {
                        parameter.ReferencedDataModel.DeviceParameterDto = GetEditEntry(parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Traverses the menu and find the parameters and its references
        /// </summary>
        /// <param name="parameterMenuDto">List of parameters in the dto</param>
        /// <param name="parentGrid">Parent Grid</param>
        /// <param name="ignoreButtons">to render buttons</param>
        /// <param name="setReadOnly">to set the read only controls where it cannot be changed</param>
        /// <param name="exchangeDtos">exchange dtos</param>
        public void TraverseMenu(ParameterMenuDto parameterMenuDto, Grid parentGrid, bool ignoreButtons = false, bool setReadOnly = false, List<DeviceParameterExchangeDto> exchangeDtos = null)
        {
            if (parameterMenuDto != null)
            {
                // For a menu that points at an IODD menu, ParameterDtos is replaced on every
                // traversal by one fresh ParameterDto per edit entry whose conversion rule names
                // that parent menu. These carry only ParameterId and DeviceParameterDto, and any
                // earlier list is discarded.
                if (!string.IsNullOrEmpty(parameterMenuDto.ReferenceMenuId))
                {
                    var deviceParameterEditEntryDtos = DeviceParameterEdits.FindAll(x => x.ConversationRule.ParentMenuId.Equals((parameterMenuDto.ReferenceMenuId)));
                    List<ParameterDto> parameters = new List<ParameterDto>();
                    foreach (var deviceParameterEditEntryDto in deviceParameterEditEntryDtos)
                    {
                        ParameterDto parameterDto = new ParameterDto();
                        parameterDto.ReferencedDataModel = new ReferencedDataModel();
                        parameterDto.ReferencedDataModel.ParameterId = deviceParameterEditEntryDto.DeviceParameter.DataId;
                        parameterDto.ReferencedDataModel.DeviceParameterDto = deviceParameterEditEntryDto;
                        parameters.Add(parameterDto);
                    }

                    parameterMenuDto.ParameterDtos = new List<ParameterDto>();
                    parameterMenuDto.ParameterDtos.AddRange(parameters);
                }

                var parametersDto = parameterMenuDto.ParameterDtos;
                var menuStack = _uiBuilder.GetVerticalStackLayout(parameterMenuDto.Name);

                foreach (var parameter in parametersDto)
                {
                    // Normally only a group's parent emits a control, and it renders all group
                    // members together as one custom control, so non-parent members produce
                    // nothing here. In read-only or no-button mode (diagnosis), groups are not
                    // combined and each member is rendered on its own.
                    if (parameter.Group != null && !setReadOnly && !ignoreButtons)
                    {
                        if (parameter.Group.IsParent)
                        {
                            AddGroupParameterControlToStack(parameterMenuDto, parameter, menuStack);
                        }
                    }
                    else
                    {
                        AddParameterControlToStack(parameterMenuDto, parameter, menuStack, ignoreButtons, setReadOnly);
                    }
                }

                // Menu conditions: for each condition id present in this menu, its value
                // (NewValue, else CurrentValue) selects the matching MenuConditionValues entry,
                // and that entry's parameters are rendered and appended. For example, if a
                // condition parameter holds "1", the parameters listed under the value "1" are
                // added, while a value with no entry adds nothing.
                if (this._deviceDto.MenuConditionParameterValues != null)
                {
                    foreach (var conditionparam in _deviceDto.MenuCondtionParameters)
                    {
                        ParameterDto parameter = parametersDto.Where(a => a.ReferencedDataModel != null && a.ReferencedDataModel.ParameterId.Equals(conditionparam)).FirstOrDefault();
                        if (parameter != null && parameter.ReferencedDataModel != null)
                        {

                            // A pending edit takes precedence over the device value, so a rebuild
                            // triggered by a change uses the newly chosen value.
                            string valueOfParam = parameter.ReferencedDataModel.NewValue ?? parameter.ReferencedDataModel.CurrentValue;
                            foreach (var conditionParameterDto in _deviceDto.MenuConditionParameterValues.Where(
                            a => a.MenuCondition.Equals(parameter.ReferencedDataModel.ParameterId)).FirstOrDefault().MenuConditionValues.Where(a => a.MenuConditionValue.Equals(valueOfParam)).FirstOrDefault()?.ParameterDtos ?? new List<ParameterDto>())
                            {
                                // Skips condition parameters already in the menu, so traversing
                                // the same menu again after a rebuild does not render or append
                                // them twice.
                                if (!parameterMenuDto.ParameterDtos.Contains(conditionParameterDto))
                                {
                                    AddParameterControlToStack(parameterMenuDto, conditionParameterDto, menuStack, ignoreButtons, setReadOnly);
                                    // Appends to the menu instance found in ParametersMenuDtos and
                                    // to its custom control list, so later caching, validation and
                                    // overview tiles include the condition parameter.
                                    this._deviceDto.ParametersMenuDtos.Where(a => a == parameterMenuDto).FirstOrDefault().ParameterDtos.Add(conditionParameterDto);
                                    this._deviceDto.ParametersMenuDtos.Where(a => a == parameterMenuDto).FirstOrDefault().CustomControl.ParameterDtos.Add(conditionParameterDto);
                                    if (!parameterMenuDto.ParameterDtos.Contains(conditionParameterDto))
                                    {
                                        parameterMenuDto?.ParameterDtos.Add(conditionParameterDto);
                                        parameterMenuDto.CustomControl.ParameterDtos.Add(conditionParameterDto);
                                    }
                                }
                            }
                        }
                    }
                }

                // The identification menu also gets the device info rows, localized with the
                // current resource culture name.
                if (!string.IsNullOrEmpty(parameterMenuDto.Id) && parameterMenuDto.Id.Equals(IDENTIFICATION_MENU_ID))
                {
                    AddDeviceInfoParameterControl(parameterMenuDto, ref menuStack, exchangeDtos, _deviceDto?.DeviceInfoParameters, cmnLocalization.pvrResource.Culture.Name);
                }

                // The custom control goes into row 0; AddParametersViewToGrid then places the
                // scroll view below it or across both rows.
                if (parameterMenuDto.CustomControl != null)
                {
                    var customControlView = GetViewOfCustomControl(parameterMenuDto.CustomControl);
                    if (customControlView != null)
                    {
                        parentGrid.Children.Add(customControlView, 0, 0);
                    }
                }

                var scrollView = _uiBuilder.GetScrollView(menuStack);

                AddParametersViewToGrid(parentGrid, scrollView, parameterMenuDto);
            }
            else
            {
                _crossLogger.Debug("Parameter menu dto is null");
            }
        }

        /// <summary>
        /// Add the related grouped parameter to the stack
        /// </summary>
        /// <param name="parameterMenuDto">Parameter menu dto</param>
        /// <param name="parameter">Parameter Dto</param>
        /// <param name="menuStack">Menu stack</param>
        public void AddGroupParameterControlToStack(ParameterMenuDto parameterMenuDto, ParameterDto parameter, StackLayout menuStack)
        {
            // Collects every parameter in the menu that shares the parent's GroupId, the parent
            // included, into a new CustomControlDto with the group's control type, and renders it
            // through GetViewOfCustomControl, which also resolves the members' data models.
            if (parameterMenuDto != null)
            {
                var customControlDto = new CustomControlDto();
                customControlDto.ParameterDtos = new List<ParameterDto>();

                var groupParameterDtos = parameterMenuDto.ParameterDtos?.FindAll(x => x.Group != null && x.Group.GroupId.Equals(parameter.Group.GroupId));

                if (parameter != null)
                {
                    customControlDto.ControlType = parameter.Group?.ControlType;

                    if (groupParameterDtos != null)
                    {
                        customControlDto.ParameterDtos.AddRange(groupParameterDtos);
                    }

                    var customView = GetViewOfCustomControl(customControlDto);

                    // With a null stack the view is still built, along with its binding side
                    // effects, but it is not shown.
                    if (menuStack != null)
                    {
                        menuStack.Children.Add(customView);
                    }
                }
                else
                {
                    _crossLogger.Debug("Parameter dto should not be null");
                    return;
                }
            }
            else
            {
                _crossLogger.Debug("ParameterMenuDto should not be null");
            }
        }

        /// <summary>
        /// Add the device info parameter control into the menu stack
        /// </summary>
        /// <param name="parameterMenu">parameter menu</param>
        /// <param name="menuStack">menu stack</param>
        /// <param name="exchangeDtos">List of parameter exchange dtos</param>
        /// <param name="deviceInfoParameters">device info parameters</param>
        /// <param name="cultureName">culture name</param>
        public void AddDeviceInfoParameterControl(ParameterMenuDto parameterMenu, ref StackLayout menuStack, List<DeviceParameterExchangeDto> exchangeDtos, List<ParameterDto> deviceInfoParameters, string cultureName)
        {
            // Each device info parameter gets a synthetic read-only edit entry with DisplayFormat
            // "deviceInfo". Its value comes from the IODD, using the ids held by
            // ProcessValueParser, or from a sensor exchange dto; GetValueFromIodd takes precedence
            // when both flags are set.
            if (deviceInfoParameters != null)
            {
                foreach (var parameter in deviceInfoParameters)
                {
                    if (parameter != null && parameter.ReferencedDataModel != null)
                    {
                        DeviceParameterEditEntryDto deviceParameterEditEntryDto = new DeviceParameterEditEntryDto();
                        deviceParameterEditEntryDto.ReadOnly = true;
                        deviceParameterEditEntryDto.Name = parameter.Name;
                        deviceParameterEditEntryDto.DefaultValue = "";
                        deviceParameterEditEntryDto.DisplayFormat = "deviceInfo";

                        if (parameter.ReferencedDataModel.GetValueFromIodd)
                        {
                            deviceParameterEditEntryDto.DeviceParameter = new DeviceParameterDto();
                            // Only these four ids receive a value; any other id keeps a
                            // DeviceParameter with a null Value.
                            switch (parameter.ReferencedDataModel.ParameterId)
                            {
                                case "V_DeviceDescription":
                                    deviceParameterEditEntryDto.DeviceParameter.Value = _serviceIoddInfo.GetDeviceDescription(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), "", cultureName);
                                    break;
                                case "V_ProductFamily":
                                    deviceParameterEditEntryDto.DeviceParameter.Value = _serviceIoddInfo.GetDeviceFamily(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), cultureName);
                                    break;
                                case "V_DeviceId":
                                    // The device id is shown as a decimal number with a suffix,
                                    // for example 1234 becomes "1234 d ".
                                    deviceParameterEditEntryDto.DeviceParameter.Value = ProcessValueParser.DeviceIDInDecimal.ToString() + " d ";
                                    break;
                                case "V_ProductName":
                                    deviceParameterEditEntryDto.DeviceParameter.Value = _serviceIoddInfo.GetProductName(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), "", cultureName);
                                    break;
                            }
                            parameter.ReferencedDataModel.DeviceParameterDto = deviceParameterEditEntryDto;
                        }
                        else if (parameter.ReferencedDataModel.GetValueFromSensor)
                        {
                            // The first exchange dto with the same ParamIndex supplies the value;
                            // it is cached so a rebuild can re-add it and
                            // GetDeviceInfoParameterValue can read it.
                            var exchangeDto = exchangeDtos?.Find(x => x.ParamIndex == parameter.ReferencedDataModel.Index);
                            deviceParameterEditEntryDto.DeviceParameter = new DeviceParameterDto();
                            if (exchangeDto != null)
                            {
                                DeviceInfoCachedExchangeDtos.Add(exchangeDto);
                                deviceParameterEditEntryDto.DeviceParameter.Value = exchangeDto.HexValue.ConvertHexStringToAsciiString();
                            }
                            parameter.ReferencedDataModel.DeviceParameterDto = deviceParameterEditEntryDto;
                            // NewValue mirrors the value read, or null when no exchange dto
                            // matched, so such a row never counts as a pending edit.
                            parameter.ReferencedDataModel.NewValue = deviceParameterEditEntryDto.DeviceParameter?.Value;
                        }

                        // Uses ParameterId as the parameter name, which validation events and
                        // GetValue's cache lookup key on.
                        if (parameter != null && parameter.ReferencedDataModel != null && parameter.ReferencedDataModel.DeviceParameterDto != null && parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter != null)
                        {
                            parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Parameter = parameter.ReferencedDataModel.ParameterId;
                        }

                        // Because DeviceParameterDto is already set, AddParameterControlToStack
                        // skips its edit-entry lookup and renders the synthetic entry.
                        AddParameterControlToStack(parameterMenu, parameter, menuStack);
                        if (parameter.ReferencedDataModel.ParameterId != null)
                        {
                            // Only V_DeviceId and V_ProductName that are flagged for the overview
                            // tile are collected for LoadTheOverviewMenu.
                            if (parameter.ReferencedDataModel.ParameterId.Equals("V_DeviceId") ||
                                parameter.ReferencedDataModel.ParameterId.Equals("V_ProductName"))
                            {

                                if (parameter.ReferencedDataModel.ShowInIdentificationOverviewTile)
                                {
                                    DeviceInfoParameters.Add(parameter);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                _crossLogger.Warn("Device info list should not be null");
            }

        }

        /// <summary>
        /// Get the Custom control view
        /// </summary>
        /// <param name="customControlDto">Custom control dto</param>
        /// <returns>Returns the view</returns>
        public virtual View GetViewOfCustomControl(CustomControlDto customControlDto)
        {
            // Resolves a data model for each member, restores cached values, wires button
            // commands, drops members left without an edit entry, and hands the result to the UI
            // builder. A null ParameterDtos list yields null without logging.
            if (customControlDto != null)
            {
                if (customControlDto.ParameterDtos != null)
                {
                    foreach (var parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto != null)
                        {
                            if (!string.IsNullOrEmpty(parameterDto.ReferenceParameter))
                            {
                                ParameterDto referenceParameter;
                                // "ref#ProcessValue" is a special reference to the device's
                                // process value parameter; any other reference is looked up by Id
                                // among the referenced parameters.
                                if (parameterDto.ReferenceParameter.Equals("ref#ProcessValue"))
                                {
                                    referenceParameter = _deviceDto.ProcessValueParameter;
                                }
                                else
                                {
                                    referenceParameter = _deviceDto.ReferencedParameters.Find(x => x.Id.Equals(parameterDto.ReferenceParameter));
                                }

                                if (referenceParameter != null)
                                {
                                    parameterDto.ReferencedDataModel = referenceParameter.ReferencedDataModel;
                                    // BindingProperties defined on the member take precedence; the
                                    // referenced parameter's properties fill in only when none are
                                    // set.
                                    if (parameterDto.BindingProperties == null)
                                    {
                                        parameterDto.BindingProperties = referenceParameter.BindingProperties;
                                    }
                                }
                            }
                            else
                            {
                                if (parameterDto.ReferencedDataModel != null && parameterDto.ReferencedDataModel.DeviceParameterDto == null)
                                {
                                    var referenceDeviceParameters = DeviceParameterEdits.FindAll(x => x.DeviceParameter.Parameter.Equals(parameterDto.ReferencedDataModel.ParameterName));
                                    DeviceParameterEditEntryDto referenceDeviceParameter = null;
                                    if (referenceDeviceParameters.Count > 0)
                                    {
                                        // One edit parameter can back several buttons, so a button
                                        // takes the entry whose DefaultValue equals its
                                        // ButtonValue, while any other parameter takes the first
                                        // entry with its name.
                                        if (parameterDto.ReferencedDataModel.IsButton)
                                        {
                                            referenceDeviceParameter = referenceDeviceParameters.Find(x => x.DefaultValue.Equals(parameterDto.ReferencedDataModel.ButtonValue));
                                        }
                                        else
                                        {
                                            referenceDeviceParameter = referenceDeviceParameters.First();
                                        }
                                    }
                                    parameterDto.ReferencedDataModel.DeviceParameterDto = referenceDeviceParameter;
                                }
                            }

                            if (parameterDto.ReferencedDataModel != null && parameterDto.ReferencedDataModel.DeviceParameterDto != null)
                            {
                                // After a rebuild, GetValue returns the cached pending values, so
                                // the custom control keeps what the user had entered.
                                var val = GetValue(parameterDto.ReferencedDataModel);
                                parameterDto.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Value = val.tempValue;
                                parameterDto.ReferencedDataModel.NewValue = val.newValue;

                                if (parameterDto.ReferencedDataModel.DeviceParameterDto.isButton())
                                {
                                    parameterDto.ReferencedDataModel.SystemCommand = new Command<ReferencedDataModel>(OnSystemCommandExecuted);
                                }
                            }
                        }
                        else
                        {
                            _crossLogger.Debug("Parameter dto is null");
                        }
                    }

                    // Replaces the list on the passed-in dto itself, so the members it drops are
                    // gone from that CustomControlDto for later callers too.
                    customControlDto.ParameterDtos = customControlDto.ParameterDtos.Where(a => a.ReferencedDataModel?.DeviceParameterDto != null).ToList();

                    return _uiBuilder.GetCustomControl(customControlDto);
                }
                return null;
            }
            _crossLogger.Error("CustomControlDto is null");
            return null;
        }

        /// <summary>
        /// Add the parameters view to the grid
        /// </summary>
        /// <param name="parentGrid">Parent grid</param>
        /// <param name="parametersView">Parameters view</param>
        /// <param name="parameterMenuDto">Parameter menu dto</param>
        public void AddParametersViewToGrid(Grid parentGrid, View parametersView, ParameterMenuDto parameterMenuDto)
        {
            // Without a custom control the scroll view takes row 0 and spans both rows; with one,
            // it sits in row 1 below the custom control.
            if (parentGrid != null)
            {
                if (parametersView != null)
                {
                    if (parameterMenuDto != null && parameterMenuDto.CustomControl == null)
                    {
                        parentGrid.Children.Add(parametersView, 0, 0);
                        parametersView.SetValue(Grid.RowSpanProperty, 2);
                    }
                    else
                    {
                        parentGrid.Children.Add(parametersView, 0, 1);
                    }
                }
                else
                {
                    _crossLogger.Error("Parameters view is null");
                }
            }
            else
            {
                _crossLogger.Error("The parent grid should not be null");
            }
        }

        /// <summary>
        /// Resolves the parameter's data model, stamps it with its menu position, then builds a
        /// bound control and adds it to the stack. Unlike GetViewOfCustomControl, a resolved
        /// reference does not copy BindingProperties here.
        /// </summary>
        public virtual void AddParameterControlToStack(ParameterMenuDto parameterMenu, ParameterDto parameterDto, StackLayout menuStack, bool ignoreButtons = false, bool setReadOnly = false)
        {
            if (parameterDto != null)
            {
                if (!string.IsNullOrEmpty(parameterDto.ReferenceParameter))
                {
                    var referenceParameter = _deviceDto.ReferencedParameters.Find(x => x.Id.Equals(parameterDto.ReferenceParameter));
                    if (referenceParameter != null)
                    {
                        parameterDto.ReferencedDataModel = referenceParameter.ReferencedDataModel;
                    }
                }
                else
                {
                    if (parameterDto.ReferencedDataModel != null && parameterDto.ReferencedDataModel.DeviceParameterDto == null)
                    {
                        var referenceDeviceParameters = DeviceParameterEdits.FindAll(x => x.DeviceParameter.Parameter.Equals(parameterDto.ReferencedDataModel.ParameterName));
                        DeviceParameterEditEntryDto referenceDeviceParameter = null;
                        if (referenceDeviceParameters.Count > 0)
                        {
                            if (parameterDto.ReferencedDataModel.IsButton)
                            {
                                referenceDeviceParameter = referenceDeviceParameters.Find(x => x.DefaultValue.Equals(parameterDto.ReferencedDataModel.ButtonValue));
                            }
                            else
                            {
                                referenceDeviceParameter = referenceDeviceParameters.First();
                            }
                        }
                        parameterDto.ReferencedDataModel.DeviceParameterDto = referenceDeviceParameter;
                    }
                }

                if (parameterDto.ReferencedDataModel != null && _deviceDto != null && _deviceDto.ParametersMenuDtos != null)
                {
                    // ConfigurationStepId is the menu's position in ParametersMenuDtos, for
                    // example 2 for the third menu. FindIndex gives -1 for a menu not in that
                    // list, such as a separate simulation menu with its own id; the ?? 0 never
                    // applies, because the guard excludes a null list.
                    parameterDto.ReferencedDataModel.ConfigurationStepId = _deviceDto?.ParametersMenuDtos?.FindIndex(x => x.Id.Equals(parameterMenu.Id)) ?? 0;
                    parameterDto.ReferencedDataModel.ParameterMenuId = parameterMenu?.Id;
                }

                // A label renders only a title and gets no value or validation handling.
                if (parameterDto.IsLabel && menuStack != null)
                {
                    var titleLabel = _uiBuilder.GetTitleLabel(parameterDto.Label);
                    menuStack.Children.Add(titleLabel);
                }
                else if (parameterDto.ReferencedDataModel != null)
                {
                    // Parameters that still have no edit entry produce no control.
                    if (parameterDto.ReferencedDataModel.DeviceParameterDto != null && menuStack != null)
                    {
                        var renderer = _uiBuilder.GetTypeOfControl(parameterDto.ReferencedDataModel.DeviceParameterDto);

                        // In no-button mode a button is dropped before any value, subscription or
                        // validation work is done.
                        if (ignoreButtons)
                        {
                            if (renderer.Item1 == (int)RendererType.Button)
                            {
                                return;
                            }
                        }

                        if (setReadOnly)
                        {
                            // Read-only mode forces the plain renderer; the renderer's second
                            // value passes through unchanged.
                            renderer.Item1 = (int)RendererType.Normal;
                        }

                        var parameterControl = _uiBuilder.GetControlForParameter(renderer.Item1, renderer.Item2);

                        var val = GetValue(parameterDto.ReferencedDataModel);
                        parameterDto.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Value = val.tempValue;
                        parameterDto.ReferencedDataModel.NewValue = val.newValue;

                        //Unsubscribe If already subscribed
                        parameterDto.ReferencedDataModel.ParameterValueChanged -= ReferencedDataModel_ParameterValueChanged;
                        // Rebuilds render the same data models again, so removing the handler
                        // before adding it keeps a single subscription and one change triggers one
                        // rebuild.
                        parameterDto.ReferencedDataModel.ParameterValueChanged += ReferencedDataModel_ParameterValueChanged;
                        // Validates immediately, so the warning icon reflects the initial values
                        // as well as later edits.
                        CheckValidations(new ParameterValueChangedEventArgs(parameterDto.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Parameter, parameterDto.ReferencedDataModel.NewValue, parameterDto.ReferencedDataModel.CurrentValue));
                        if (renderer.Item1 == (int)RendererType.Button)
                        {
                            parameterDto.ReferencedDataModel.SystemCommand = new Command<ReferencedDataModel>(OnSystemCommandExecuted);
                        }
                        // The control binds to the ParameterDto, not to its data model.
                        parameterControl.BindingContext = parameterDto;
                        menuStack.Children.Add(parameterControl);
                    }
                }
                else
                {
                    // A parameter whose reference could not be resolved has no data model and
                    // renders nothing; only its reference id is written to the console.
                    Console.WriteLine("=====================" + parameterDto.ReferenceParameter);
                }
            }
            else
            {
                _crossLogger.Error("The parameter dto menu " + parameterMenu?.Id + " should not be null");
            }
        }

        /// <summary>
        /// Returns (newValue, tempValue). If a cached dirty parameter has the same parameter name,
        /// its NewValue and TempValue are used; otherwise the data model's CurrentValue and the
        /// edit entry's current value are used. For example, a user types 5, a condition change
        /// rebuilds the views, and the new control shows 5 instead of the device value.
        /// </summary>
        private (string newValue, string tempValue) GetValue(ReferencedDataModel referencedDataModel)
        {
            // The == true comparison makes a cached entry without an edit entry, whose comparison
            // yields null, count as no match.
            var cachedParameter = CachedParameterDtos.Find(x => x.ReferencedDataModel.DeviceParameterDto?.DeviceParameter.Parameter.Equals(referencedDataModel.DeviceParameterDto?.DeviceParameter.Parameter) == true);

            if (cachedParameter != null)
            {
                return (cachedParameter.ReferencedDataModel.NewValue, cachedParameter.ReferencedDataModel.TempValue);
            }
            return (referencedDataModel.CurrentValue, referencedDataModel.DeviceParameterDto.DeviceParameter.Value);
        }

        private void ReferencedDataModel_ParameterValueChanged(object sender, EventArgs e)
        {
            // Runs on the thread pool, so the rebuild does not block the caller; the events and
            // callbacks below are therefore raised on that thread.
            _ = Task.Run(async () =>
            {
                try
                {
                    if (sender is ReferencedDataModel)
                    {
                        var referencedDataModel = sender as ReferencedDataModel;
                        // Only a change to a menu-condition parameter triggers a rebuild, because
                        // that value can change which parameters a menu shows; every change is
                        // still validated below.
                        if (referencedDataModel != null && referencedDataModel.DeviceParameterDto != null && MenuCondtionParameters.Contains(referencedDataModel.ParameterId))
                        {
                            ParameterizationJSONUIPageModel.ShowLoaderCallback(true);

                            lock (TemplateParametersProvider.ParameterReadLock)
                            {
                                //Save the dirty parameter to Cache List
                                SetDirtyParametersInCache();

                                var exchangeDtos = _parameterConfigurationSingleton.GetParameterExchangeDtosForJSOnBuilder(_vendorId, _deviceId, _productId, true);
                                // Adds the cached sensor-sourced device info dtos, so the
                                // identification rows keep their values after the rebuild.
                                exchangeDtos.AddRange(DeviceInfoCachedExchangeDtos);
                                IODDParserUtil.Instance.SetTemplateParameterProvider(ServiceProvider.Resolve<ITemplateParametersProvider>());
                                // Points the parser utility at the resolved provider and
                                // initializes its JSON dto for this device before Init rebuilds
                                // from it.
                                IODDParserUtil.Instance.InitializeJSONDto(_deviceId);
                                Init(exchangeDtos);

                                UpdateViews(exchangeDtos);
                                // The cache is cleared only after the update event has been
                                // raised, once the rebuilt views have read their restored values.
                                CachedParameterDtos.Clear();
                            }
                        }

                        // Validation takes the same lock, so it does not run while a rebuild is in
                        // progress on another thread.
                        lock (TemplateParametersProvider.ParameterReadLock)
                        {
                            CheckValidations(e as ParameterValueChangedEventArgs);
                        }

                        // Hides the loader on every completed path; the catch block hides it on
                        // failure too.
                        ParameterizationJSONUIPageModel.ShowLoaderCallback(false);
                    }
                }
                catch (Exception ex)
                {
                    CrossLogger.Current.Error(ex.Message);
                    ParameterizationJSONUIPageModel.ShowLoaderCallback(false);
                }
            });
        }

        public void UpdateViews(List<DeviceParameterExchangeDto> exchangeDtos)
        {
            // Subscribers receive the exchange dtos wrapped in SingleDataEventArgs.
            UpdateViewEventHandler?.Invoke(this, new SingleDataEventArgs(exchangeDtos));
        }

        public void CheckValidations(ParameterValueChangedEventArgs eventArgs)
        {
            // Rebuilt from scratch: all referenced parameters are validated, while menu parameters
            // are validated only when they are not references, because those share data models
            // with the referenced list.
            ErroneousParameters.Clear();
            if (_deviceDto != null)
            {
                if (_deviceDto.ReferencedParameters != null)
                {
                    ValidateParameters(_deviceDto.ReferencedParameters, false, true, eventArgs);
                }
                else
                {
                    _crossLogger.Debug("Referenced parameters list is null");
                }

                if (_deviceDto.ParametersMenuDtos != null)
                {
                    foreach (var parameterMenu in _deviceDto.ParametersMenuDtos)
                    {
                        if (parameterMenu != null)
                        {
                            ValidateParameters(parameterMenu.ParameterDtos, true, false, eventArgs);
                        }
                        else
                        {
                            _crossLogger.Debug("Parmeter menu is null");
                        }
                    }
                }

                ShowWarningIconOnUI();
            }
            else
            {
                _crossLogger.Debug("DeviceDto is null");
            }
        }

        private void ShowWarningIconOnUI()
        {
            // Both the page callback and the provider must be present; the icon is shown when the
            // provider reports at least one page index with erroneous parameters.
            if (ParameterizationJSONUIPageModel.ShowWarningCallback != null && _templateParametersProvider != null)
            {
                if (_templateParametersProvider.GetErroneousParametersPageIndices().Count > 0)
                {
                    ParameterizationJSONUIPageModel.ShowWarningCallback(true);
                }
                else
                {
                    ParameterizationJSONUIPageModel.ShowWarningCallback(false);
                }
            }
        }

        private void ValidateParameters(List<ParameterDto> parameters, bool validateMenuParameters, bool validateReferencedParameters, ParameterValueChangedEventArgs eventArgs)
        {
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    if (parameter != null)
                    {
                        if (parameter.ReferencedDataModel != null && !parameter.IsLabel)
                        {
                            // Because of the else-if order, a menu pass skips reference
                            // parameters, while a referenced pass validates every data-backed,
                            // non-label parameter.
                            if (validateMenuParameters && string.IsNullOrEmpty(parameter.ReferenceParameter))
                            {
                                ValidateAndAddErroneousParameters(parameter.ReferencedDataModel, eventArgs);
                            }
                            else if (validateReferencedParameters)
                            {
                                ValidateAndAddErroneousParameters(parameter.ReferencedDataModel, eventArgs);
                            }
                        }
                    }
                    else
                    {
                        _crossLogger.Debug("Parameter should not be null");
                    }
                }
            }
            else
            {
                _crossLogger.Debug("Parameter dtos list is null");
            }
        }

        private void ValidateAndAddErroneousParameters(ReferencedDataModel referencedDataModel, ParameterValueChangedEventArgs eventArgs)
        {
            // A true result from PerformValidation marks the model as erroneous. A model is listed
            // once, and only if AddParameterControlToStack stamped it with a menu id.
            if (referencedDataModel.PerformValidation(eventArgs))
            {
                if (!ErroneousParameters.Contains(referencedDataModel))
                {
                    if (!string.IsNullOrEmpty(referencedDataModel.ParameterMenuId))
                    {
                        ErroneousParameters.Add(referencedDataModel);
                    }
                }
            }
        }

        public void SetDirtyParametersInCache()
        {
            // Snapshots dirty parameters: every dirty referenced parameter, plus dirty menu
            // parameters that are neither labels nor references, since references share the
            // referenced parameters' data models.
            CachedParameterDtos.Clear();
            if (_deviceDto != null)
            {
                if (_deviceDto.ReferencedParameters != null)
                {
                    foreach (var parameterDto in _deviceDto.ReferencedParameters)
                    {
                        if (parameterDto != null)
                        {
                            if (parameterDto.ReferencedDataModel != null && parameterDto.ReferencedDataModel.IsDirty)
                            {
                                CachedParameterDtos.Add(parameterDto);
                            }
                        }
                    }
                }
                else
                {
                    _crossLogger.Debug("Device dto referenced parameters list is null");
                }

                if (_deviceDto.ParametersMenuDtos != null)
                {
                    foreach (var parameterMenu in _deviceDto.ParametersMenuDtos)
                    {
                        if (parameterMenu != null)
                        {
                            if (parameterMenu.ParameterDtos != null)
                            {
                                foreach (var parameterDto in parameterMenu.ParameterDtos)
                                {
                                    if (parameterDto != null && !parameterDto.IsLabel && string.IsNullOrEmpty(parameterDto.ReferenceParameter))
                                    {
                                        if (parameterDto.ReferencedDataModel != null && parameterDto.ReferencedDataModel.IsDirty)
                                        {
                                            CachedParameterDtos.Add(parameterDto);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                _crossLogger.Debug("DeviceDto parameter dtos list is null");
                            }
                        }
                    }
                }
                else
                {
                    _crossLogger.Debug("DeviceDto parameter menu list is null");
                }
            }
            else
            {
                _crossLogger.Debug("Device dto is null");
            }
        }

        public void OnSystemCommandExecuted(ReferencedDataModel command)
        {
            // With mocked Bluetooth a not-supported popup is shown instead; otherwise the tap flag
            // is set and ButtonClickedEventHandler runs synchronously while the parameter lock is
            // held.
            if (!CrossBluetooth.UseMock)
            {
                if (command != null)
                {
                    lock (TemplateParametersProvider.ParameterReadLock)
                    {
                        command.IsButtonTapped = true;
                        OnButtonClicked(command);
                    }
                }
                else
                {
                    _crossLogger.Debug("Unable to fire the command as it was set null");
                    return;
                }
            }
            else
            {
                Util.ShowNotSupportedPopup();
            }

        }

        private void OnButtonClicked(ReferencedDataModel command)
        {
            ButtonClickedEventHandler?.Invoke(this, new SingleDataEventArgs(command));
        }

        /// <summary>
        /// Loads the Overview Layout
        /// </summary>
        /// <returns>returns a View</returns>
        public View LoadTheOverviewMenu()
        {
            // A fresh stack is built on every call, so earlier tiles are not reused.
            _overviewView = _uiBuilder.GetStackLayoutWithOptions();

            var identificationMenu = _deviceDto.ParametersMenuDtos?.Find(x => x.Id?.Equals(IDENTIFICATION_MENU_ID) == true);
            var overviewTileIdentitiyMenu = _deviceDto.OverviewTiles?.Find(x => x.Id?.Equals(IDENTIFICATION_MENU_ID) == true);


            // A tile is generated from the identification menu only when the template defines no
            // identification tile of its own.
            if (identificationMenu != null && overviewTileIdentitiyMenu == null)
            {
                List<ParameterDto> parameterDtos;
                if (identificationMenu.ParameterDtos != null)
                {
                    // ToList copies the menu's list, so appending the device info rows below does
                    // not change the identification menu itself.
                    parameterDtos = identificationMenu.ParameterDtos.ToList();
                }
                else
                {
                    parameterDtos = new List<ParameterDto>();
                }

                parameterDtos.AddRange(DeviceInfoParameters);

                var overViewView = _uiBuilder.GetOverviewTile(parameterDtos);
                overViewView.BindingContext = identificationMenu;

                _overviewView.Children.Add(overViewView);
            }

            if (_deviceDto.OverviewTiles == null)
            {
                return _overviewView;
            }

            // Each tile resolves its references, applies menu conditions the same way TraverseMenu
            // does but without rendering, and is then built; a custom-control tile replaces the
            // plain tile.
            foreach (var parameterMenu in _deviceDto.OverviewTiles)
            {
                View overviewTile = null;
                foreach (var parameterDto in parameterMenu.ParameterDtos)
                {
                    if (!string.IsNullOrEmpty(parameterDto.ReferenceParameter))
                    {
                        var refparameterDto = _deviceDto.ReferencedParameters.Find(x => x.Id.Equals(parameterDto.ReferenceParameter));
                        if (refparameterDto != null)
                        {
                            parameterDto.ReferencedDataModel = refparameterDto.ReferencedDataModel;
                        }
                    }
                }

                if (_deviceDto.MenuCondtionParameters != null && _deviceDto.MenuConditionParameterValues != null)
                {
                    foreach (var conditionparam in _deviceDto.MenuCondtionParameters)
                    {
                        ParameterDto parameter = parameterMenu.ParameterDtos.Where(a => a.ReferencedDataModel != null && a.ReferencedDataModel.ParameterId.Equals(conditionparam)).FirstOrDefault();
                        if (parameter != null && parameter.ReferencedDataModel != null)
                        {

                            // A pending edit takes precedence, so the tile shows the parameters
                            // that match the value currently chosen.
                            string valueOfParam = parameter.ReferencedDataModel.NewValue ?? parameter.ReferencedDataModel.CurrentValue;

                            foreach (var conditionParameterDto in _deviceDto.MenuConditionParameterValues.Where(
                            a => a.MenuCondition.Equals(parameter.ReferencedDataModel.ParameterId)).FirstOrDefault().MenuConditionValues.Where(a => a.MenuConditionValue.Equals(valueOfParam)).FirstOrDefault()?.ParameterDtos ?? new List<ParameterDto>())
                            {
                                if (!parameterMenu.ParameterDtos.Contains(conditionParameterDto))
                                {
                                    parameterMenu.ParameterDtos.Add(conditionParameterDto);
                                    // The custom control list is updated only when the tile has a
                                    // custom control.
                                    parameterMenu.CustomControl?.ParameterDtos.Add(conditionParameterDto);
                                }
                            }
                        }
                    }
                }

                overviewTile = _uiBuilder.GetOverviewTile(parameterMenu.ParameterDtos);

                if (parameterMenu.CustomControl != null)
                {
                    foreach (var parameterDto in parameterMenu.CustomControl.ParameterDtos)
                    {
                        // Same reference resolution as GetViewOfCustomControl, including keeping
                        // BindingProperties already set on the member.
                        if (!string.IsNullOrEmpty(parameterDto.ReferenceParameter))
                        {
                            var refparameterDto = _deviceDto.ReferencedParameters.Find(x => x.Id.Equals(parameterDto.ReferenceParameter));
                            if (refparameterDto != null)
                            {
                                parameterDto.ReferencedDataModel = refparameterDto.ReferencedDataModel;
                                if (parameterDto.BindingProperties == null)
                                {
                                    parameterDto.BindingProperties = refparameterDto.BindingProperties;
                                }
                            }
                        }
                    }

                    overviewTile = _uiBuilder.GetOverviewTile(parameterMenu.ParameterDtos, parameterMenu.CustomControl);
                }

                if (overviewTile != null)
                {
                    overviewTile.BindingContext = parameterMenu;
                    // Tile height is 150 on phones and 260 on every other idiom.
                    overviewTile.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 150 : 260;
                    _overviewView.Children.Add(overviewTile);
                }
                else
                {
                    CrossLogger.Current.Warn("Overview tile is null");
                }
            }
            return _overviewView;
        }

        /// <summary>
        /// Get the diagnosis view
        /// </summary>
        /// <returns>returns the view</returns>
        public View LoadTheDiagnosisMenu()
        {
            // Scans every menu; a diagnosis menu is traversed with buttons omitted and controls
            // forced read-only. If several menus match, the last one wins; if none matches, the
            // previously built view, initially null, is returned.
            foreach (ParameterMenuDto parameterMenuDto in _deviceDto.ParametersMenuDtos)
            {
                if (parameterMenuDto.Id.Equals(DIAGNOSIS_MENU_ID))
                {
                    var mainGrid = _uiBuilder.GetGridWithTwoEqualRowsOneColumn(parameterMenuDto.Name);
                    TraverseMenu(parameterMenuDto, mainGrid, true, true);

                    if (mainGrid.Children.Count > 0)
                    {
                        _diagnosisView = mainGrid;
                    }
                    else
                    {
                        _diagnosisView = null;
                    }

                }
            }

            return _diagnosisView;
        }

        /// <summary>
        /// Get the simulation menu view
        /// </summary>
        /// <returns>Returns the view</returns>
        public View LoadSimulationMenu()
        {
            // Traversal reads and mutates shared state that a background rebuild may also touch,
            // so it runs under the parameter lock.
            lock (TemplateParametersProvider.ParameterReadLock)
            {
                if (_deviceDto == null || _deviceDto.SimulationMenu == null)
                {
                    // An empty ContentView is returned, instead of null, when there is no
                    // simulation menu or its id does not match.
                    return new ContentView();
                }

                var parameterMenuDto = _deviceDto.SimulationMenu;
                if (parameterMenuDto.Id.Equals(SIMULATION_MENU_ID))
                {
                    var mainGrid = _uiBuilder.GetGridWithTwoEqualRowsOneColumn(parameterMenuDto.Name);
                    TraverseMenu(parameterMenuDto, mainGrid);

                    if (mainGrid.Children.Count > 0)
                    {
                        _simulationView = mainGrid;
                    }
                    else
                    {
                        // A simulation grid that received no children results in a null view.
                        _simulationView = null;
                    }
                }
                else
                {
                    return new ContentView();
                }
            }



            return _simulationView;
        }

        public void SetDeviceDto(DeviceDto deviceDto)
        {
            // Only replaces the template; nothing is rebuilt until Init or a Load method runs.
            _deviceDto = deviceDto;
        }

        public void Clean()
        {
            // Clears the parameter and edit collections and the overview and diagnosis views; the
            // template, device ids, condition ids, device info lists, errors and simulation view
            // are kept.
            ParametersMenuDictionary?.Clear();
            DeviceParameters?.Clear();
            CachedParameterDtos?.Clear();
            DeviceParameterEdits?.Clear();
            _overviewView = null;
            _diagnosisView = null;
        }

        /// <summary>
        /// Set the parameter values from referenced data model new value
        /// </summary>
        /// <param name="parameters">Parameter dtos</param>
        public void ResetParameters(List<ParameterDto> parameters)
        {
            // Discards pending edits: each dirty, non-label, non-reference parameter's NewValue is
            // set back to the device value. Reference parameters are reset through
            // ResetReferenceParameters on the shared data models.
            if (parameters != null)
            {
                foreach (ParameterDto parameter in parameters)
                {
                    if (parameter != null && !parameter.IsLabel && string.IsNullOrEmpty(parameter.ReferenceParameter))
                    {
                        if (parameter.ReferencedDataModel != null && parameter.ReferencedDataModel.IsDirty)
                        {
                            parameter.ReferencedDataModel.NewValue = parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Value;
                        }
                    }
                }
            }
            else
            {
                _crossLogger.Info("parameters is null");
            }
        }
        /// <summary>
        /// Reset the referenced parameters
        /// </summary>
        public void ResetReferenceParameters(List<ParameterDto> referencedParameters)
        {
            if (referencedParameters != null)
            {
                foreach (ParameterDto parameter in referencedParameters)
                {
                    if (parameter != null)
                    {
                        if (parameter.ReferencedDataModel != null && parameter.ReferencedDataModel.IsDirty)
                        {
                            // Restores the device value held by the edit entry for each dirty
                            // referenced parameter.
                            parameter.ReferencedDataModel.NewValue = parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Value;
                        }
                    }
                }
            }
        }

        public void SetTemplateProvider(ITemplateParametersProvider templateParametersProvider)
        {
            // Without this provider, ShowWarningIconOnUI makes no changes.
            _templateParametersProvider = templateParametersProvider;
        }

        /// <summary>
        /// Get the device info parameter value
        /// </summary>
        /// <param name="index">Parameter index</param>
        /// <returns>Returns the value</returns>
        public string GetDeviceInfoParameterValue(int index)
        {
            // Returns an empty string when no cached exchange dto has this index or its hex value
            // is null. Only sensor-sourced device info rows that were cached during identification
            // traversal can be found.
            string value = "";
            var exchangeDto = DeviceInfoCachedExchangeDtos?.Find(x => x.ParamIndex == index);
            var hexValue = exchangeDto?.HexValue;
            if (hexValue != null)
            {
                value = hexValue.ConvertHexStringToAsciiString();
            }

            return value;
        }
        #endregion
    }
}
