/*
 * Builds the parameter screens for one device from its IODD description and passes read/write
 * progress from the reader/writer class on to a caller-supplied callback. InitDeviceDetails must
 * run first, because every service call uses the stored vendor, device and product ids and the
 * locale. ReadParameterValues and WriteParameterValues hand the work to the reader/writer class
 * with this instance as its callback. When reading finishes, the raw values are decoded into
 * parameters, edit entries and menus, and a scroll view and a configuration step are built for
 * each menu. The diagnosis and overview views are built after that. The configuration steps live
 * in a shared singleton, so rebuilding them replaces what other consumers of that singleton see.
 */
using System;
using System.Collections.Generic;
using Plugin.CrossLogger;
using System.Diagnostics.CodeAnalysis;
using DrateMex.Classes;
using DrateMex.Classes.GenericParameterization;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Interfaces;
using DrateMex.Models;
using DrateMex.Resources.Localization;
using Xamarin.Forms;
using DeviceParameterDto = Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceParameterDto;
using DeviceParameterEditEntryDto = Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceParameterEditEntryDto;
using DeviceParameterExchangeDto = Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceParameterExchangeDto;
using DeviceParameterMenuDto = Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceParameterMenuDto;
using IServiceIoddInfo = Zalrovia.Linerecorder.IoddParserLibrary.Interfaces.IServiceIoddInfo;
using IServiceIoddParameters = Zalrovia.Linerecorder.IoddParserLibrary.Interfaces.IServiceIoddParameters;
using UIComponent;

namespace DrateMex.Services.GenericParameters
{
    /// <summary>
    /// Plays two roles: the UI-facing provider, and the progress callback that the reader/writer
    /// class reports to. Most callback methods forward straight to IParameterValuesReaderAndWriter.
    /// </summary>
    public class GenericParametersProvider : IGenericParametersProvider, IGenericParameterReaderWriter
    {
        /// <summary>
        /// Static, so FinishedReadingParameterValues is serialized across every instance of this
        /// class, not only within one.
        /// </summary>
        public static readonly object _lockObject = new object();

        #region fields

        /// <summary>
        /// Set by LoadTheDiagnosisMenu, and null when no diagnosis menu produced any controls.
        /// Clean also sets it to null.
        /// </summary>
        private ScrollView _diagnosisView;
        /// <summary>
        /// Starts as an empty layout so GetOverviewView has something to return before the first
        /// read. LoadTheOverviewMenu replaces it and Clean sets it to null.
        /// </summary>
        private StackLayout _overviewView = new StackLayout();
        private IGenericUIComponentProvider _uiBuilder;

        /// <summary>
        /// Device identity used in every IODD service call. These stay null until InitDeviceDetails
        /// runs.
        /// </summary>
        private string _vendorId;
        private string _deviceId;
        private string _productId;
        private string _locale;

        private readonly ICrossLogger _crossLogger;
        private readonly IGenericParameterReaderWriterClass _genericParameterReaderWriterClass;
        private readonly IServiceIoddParameters _serviceIoddParameters;
        private readonly IServiceIoddInfo _serviceIoddInfo;
        private readonly IParameterConfigurationSingleton _parameterConfigurationSingleton;

        /// <summary>
        /// Compared with configuration step and menu ids to choose the identification tile and the
        /// diagnosis menu.
        /// </summary>
        private const string IDENTIFICATION_MENU_ID = "M_MR_SR_Ident";
        private const string DIAGNOSIS_MENU_ID = "M_MR_SR_Diagnosis";

        /// <summary>
        /// Error code reported when loading the IODD data throws.
        /// </summary>
        private const int COMMAND_ERROR = 2;
        /// <summary>
        /// Control-type codes compared with the first value returned by GetTypeOfControl.
        /// </summary>
        private const int CONTROL_SYSTEM_COMMAND = 3;
        private const int CONTROL_LABEL = 8;

        #endregion

        #region properties

        /// <summary>
        /// Replaced on each finished read, and may be null when the service finds no menus.
        /// </summary>
        public List<DeviceParameterMenuDto> MenuList { get; set; }

        /// <summary>
        /// Receiver of all forwarded events. ReadParameterValues, WriteParameterValues and
        /// SetCallback replace it.
        /// </summary>
        public IParameterValuesReaderAndWriter IParameterValuesReaderAndWriter { get; set; }

        /// <summary>
        /// Replaced as a whole on each finished read. Menu traversal and error-name lookup search
        /// this list.
        /// </summary>
        public List<DeviceParameterEditEntryDto> DeviceParameterEdits { get; set; } = new List<DeviceParameterEditEntryDto>();

        /// <summary>
        /// The reference never changes; its contents are cleared and refilled on each finished
        /// read.
        /// </summary>
        public List<DeviceParameterDto> DeviceParameters { get; } = new List<DeviceParameterDto>();

        /// <summary>
        /// Holds only top-level menus whose layout received at least one child, each mapped to that
        /// layout wrapped in a scroll view.
        /// </summary>
        public Dictionary<DeviceParameterMenuDto, ScrollView> ParametersMenuDictionary = new Dictionary<DeviceParameterMenuDto, ScrollView>();

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the dependencies; the device details must be supplied separately through
        /// InitDeviceDetails.
        /// </summary>
        public GenericParametersProvider(IGenericUIComponentProvider genericUIComponentProvider,
                                        ICrossLogger crossLogger,
                                        IServiceIoddParameters serviceIoddParameters,
                                        IServiceIoddInfo serviceIoddInfo,
                                        IParameterConfigurationSingleton parameterConfigurationSingleton,
                                        IGenericParameterReaderWriterClass genericParameterReaderWriterClass)
        {
            _uiBuilder = genericUIComponentProvider;
            _crossLogger = crossLogger;
            _serviceIoddParameters = serviceIoddParameters;
            _serviceIoddInfo = serviceIoddInfo;
            _parameterConfigurationSingleton = parameterConfigurationSingleton;
            _genericParameterReaderWriterClass = genericParameterReaderWriterClass;
        }

        #endregion

        #region Public Result Methods

        /// <summary>
        /// Returns the same instance so calls can be chained, for example
        /// InitDeviceDetails(...).ReadParameterValues(cb).
        /// </summary>
        public IGenericParametersProvider InitDeviceDetails(string vendorId, string deviceId, string productId, string locale)
        {
            _vendorId = vendorId;
            _deviceId = deviceId;
            _productId = productId;
            _locale = locale;
            return this;
        }

        /**
         * @brief This method will read the parameters from the device for this device instance.
         * @param callback Will be called for each changes of the parameter reading progress like error or done or progress during the parameter value reading
         * */
        public void ReadParameterValues(IParameterValuesReaderAndWriter callback)
        {
            // Stored before the try block so both the catch branch and later forwarded events
            // reach this callback.
            IParameterValuesReaderAndWriter = callback;
            try
            {
                var deviceParameterExchangeDtos = _serviceIoddParameters.GetRawData(_vendorId, _deviceId);
                var deviceCapabilities = _serviceIoddInfo.GetDeviceCapabilities(_vendorId, _deviceId, _productId);
                // Passing this makes the results come back through FinishedReadingParameterValues,
                // OnProgressUpdated and OnErrorOcurred.
                _genericParameterReaderWriterClass.ReadParameterValues(deviceParameterExchangeDtos, deviceCapabilities, this);
            }
            catch (Exception e)
            {
                // Any exception from the three calls above is logged, and the caller gets a fixed
                // message with COMMAND_ERROR instead of the exception.
                _crossLogger.Error(e.Message);
                IParameterValuesReaderAndWriter.OnErrorOcurred(new ErrorCodes() { ErroMessage = "Error occurred while loading parameters from IODD", ErrorCode = COMMAND_ERROR });
            }
        }

        /**
         * @brief This method will write the parameters to the device for this device instance.
         * @param callback Will be called for each changes of the parameter writing progress like error or done or progress during the parameter value writing
         * */
        public void WriteParameterValues(IParameterValuesReaderAndWriter callback, bool ignoreBlockParameterization = false)
        {
            IParameterValuesReaderAndWriter = callback;

            // Unlike the read path, exceptions from these calls are not caught here and reach the
            // caller.
            var deviceCapabilities = _serviceIoddInfo.GetDeviceCapabilities(_vendorId, _deviceId, _productId);
            // The values to write come from the configuration singleton, not from this instance's
            // parameter lists.
            var parameterExchangeDtos = _parameterConfigurationSingleton.GetParameterExchangeDtos(_vendorId, _deviceId, _productId);
            // OnSystemCommandExecuted passes true for ignoreBlockParameterization; other callers
            // get false by default.
            _genericParameterReaderWriterClass.WriteParameterValues(parameterExchangeDtos, deviceCapabilities, this,
                                                                    ignoreBlockParameterization);
        }

        /// <summary>
        /// Empties the lists and drops both views, so GetOverviewView and GetDiagnosisView return
        /// null until the next finished read. MenuList is not cleared.
        /// </summary>
        public void Clean()
        {
            DeviceParameterEdits?.Clear();
            DeviceParameters?.Clear();
            ParametersMenuDictionary?.Clear();

            _diagnosisView = null;
            _overviewView = null;
        }

        public void FinishedReadingParameterValues(List<DeviceParameterExchangeDto> deviceParameterExchangeDtos)
        {
            lock (_lockObject)
            {
                // A null list is only logged; the callback is not notified in that case.
                if (deviceParameterExchangeDtos != null)
                {
                    DeviceParameters.Clear();

                    foreach (DeviceParameterExchangeDto deviceParameterExchangeDto in deviceParameterExchangeDtos)
                    {
                        // Each exchange entry carries an index and a hex value, which may decode
                        // into several parameters, so AddRange is used.
                        DeviceParameters.AddRange(_serviceIoddParameters.GetParameterByRawValue(deviceParameterExchangeDto.ParamIndex,
                                                                                                deviceParameterExchangeDto.HexValue,
                                                                                                _vendorId,
                                                                                                _deviceId,
                                                                                                _productId));
                    }
                    DeviceParameterEdits = _serviceIoddParameters.GetParameterEditEntriesByDeviceAndParameters(_vendorId, _deviceId, _productId, _locale, DeviceParameters, true);
                    MenuList = _serviceIoddParameters.GetMenusByDeviceMatchingToParameterEEs(_vendorId, _deviceId, _productId, _locale, DeviceParameterEdits);
                    // Cleared before rebuilding so that repeated reads do not add a second entry
                    // for the same menu.
                    ParametersMenuDictionary.Clear();
                    if (_parameterConfigurationSingleton.ConfigurationSteps != null)
                    {
                        // ConfigurationSteps belongs to the shared singleton, so clearing it here
                        // affects every user of that singleton.
                        _parameterConfigurationSingleton.ConfigurationSteps.Clear();
                    }
                    if (MenuList != null)
                    {
                        foreach (var childMenu in MenuList)
                        {
                            StackLayout menuStack = _uiBuilder.GetParentMenuStack(childMenu.MenuId);
                            var configurationStep = _genericParameterReaderWriterClass.GetConfigurationStep(childMenu.MenuId, childMenu.Name);
                            TraverseMenu(childMenu, menuStack, configurationStep);
                            // A menu whose entries were all ignored or skipped produces an empty
                            // layout and is left out of both the dictionary and the configuration
                            // steps.
                            if (menuStack != null && menuStack.Children.Count > 0)
                            {
                                ParametersMenuDictionary.Add(childMenu, _uiBuilder.GetScrollView(menuStack));
                                _parameterConfigurationSingleton.ConfigurationSteps?.Add(configurationStep);
                            }
                        }
                    }
                    else
                    {
                        _crossLogger.Debug("Menu list is null");
                    }

                    // Order matters: the diagnosis pass looks up steps built in the loop above,
                    // and the overview iterates the steps that loop added.
                    LoadTheDiagnosisMenu();
                    LoadTheOverviewMenu();

                    // Completion is signalled with an empty string and null.
                    IParameterValuesReaderAndWriter?.FinishedReadingParameterValues(string.Empty, null);
                    return;
                }

                _crossLogger.Debug("The exchange dto list is null");
            }
        }

        public void FinsihedWritingParameterValues()
        {
            // Forwarded without a null check, so a callback must have been set.
            IParameterValuesReaderAndWriter.FinsihedWritingParameterValues();
        }

        /// <summary>
        /// Rewrites the error message into a readable list of failed command names, then forwards
        /// the error.
        /// </summary>
        public void OnErrorOcurred(ErrorCodes error)
        {
            string commandNames = "";
            if (error != null)
            {
                if (error.IsBlockParameterizationError)
                {
                    // A block-parameterization failure uses the localized message, and the failed
                    // command ids are not examined.
                    commandNames = cmnLocalization.pvrResource.TxtBlockParametrizationErrorMessage;
                }
                else if (error.FailedCommandIds != null)
                {
                    foreach (string commandId in error.FailedCommandIds)
                    {
                        // Ids are parsed as decimal integers and matched against ParamIndex;
                        // int.Parse throws for non-numeric ids. For example, ids "58" and "60"
                        // matching entries named A and B give "A, B"; an id with no matching entry
                        // is skipped.
                        string failedCommandName = DeviceParameterEdits?.Find(x => x?.DeviceParameter.ParamIndex == int.Parse(commandId))?.Name;
                        if (failedCommandName != null)
                        {
                            commandNames = (string.IsNullOrEmpty(commandNames)) ? failedCommandName : commandNames + ", " + failedCommandName;
                        }
                    }
                }
                // The original message is kept when no names were found.
                if (!string.IsNullOrEmpty(commandNames))
                {
                    error.ErroMessage = commandNames;
                }
                IParameterValuesReaderAndWriter?.OnErrorOcurred(error);
                return;
            }
            // A null error is only logged, and the callback is not called.
            _crossLogger.Warn("Error occurred while writing the error");

        }

        public void OnProgressUpdated(int progress)
        {
            // These forwarders also need a non-null callback.
            IParameterValuesReaderAndWriter.OnProgressUpdated(progress);
        }

        public void StartedReadingParameterValues()
        {
            IParameterValuesReaderAndWriter.StartedReadingParameterValues();
        }

        public void StartedWritingParameterValues()
        {
            IParameterValuesReaderAndWriter.StartedWritingParameterValues();
        }

        public View GetOverviewView()
        {
            // Returns null after Clean.
            return _overviewView;
        }

        public View GetDiagnosisView()
        {
            return _diagnosisView;
        }

        #endregion

        #region Public Methods

        //This function traverses through the menus. All the parameters belonging to the current menu will be added to 
        //menuStack param. Sub menus that contain parameters get a title label before their parameters.
        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        public virtual void TraverseMenu(DeviceParameterMenuDto deviceParameterMenuDto, StackLayout menuStack, ConfigurationStep configurationStep, bool ignoreButtons = false, bool setReadOnly = false)
        {
            // Recursion is depth-first, and the same layout and configuration step are shared
            // across the whole subtree. Every nested parameter therefore ends up in the top-level
            // menu's step and stack.
            if (deviceParameterMenuDto == null)
            {
                _crossLogger.Debug("deviceParameterMenuDto is null");
                return;
            }

            // A menu contributes its own parameters only when it has conversation rules.
            if (deviceParameterMenuDto.ParameterConversationRules != null && deviceParameterMenuDto.ParameterConversationRules.Count > 0)
            {
                TraverseParameterConversationRules(deviceParameterMenuDto, menuStack, configurationStep, ignoreButtons, setReadOnly);
            }
            if (deviceParameterMenuDto.MenuReferences == null)
            {
                return;
            }
            foreach (DeviceParameterMenuDto menuReference in deviceParameterMenuDto.MenuReferences)
            {
                // Only the submenu's direct entries are checked, so a submenu whose parameters sit
                // only in deeper levels gets no title of its own.
                if (DoesMenuContainsParameters(menuReference))
                {
                    menuStack?.Children.Add(_uiBuilder.GetMenuTitleLabel(menuReference.Name));
                }
                TraverseMenu(menuReference, menuStack, configurationStep, ignoreButtons, setReadOnly);
            }
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        public virtual void TraverseParameterConversationRules(DeviceParameterMenuDto deviceParameterMenuDto, 
                                                                StackLayout menuStack, ConfigurationStep configurationStep, bool ignoreButtons = false, bool setReadOnly = false)
        {
            // FindAll never returns null, so in practice the check below guards only the empty
            // case.
            var entries = DeviceParameterEdits.FindAll(x => x.ConversationRule.ParentMenuId.Equals(deviceParameterMenuDto.MenuId));

            if (entries == null || entries.Count <= 0)
            {
                return;
            }

            foreach (DeviceParameterEditEntryDto entry in entries)
            {
                // Status collections named in DoIgnoreParameter are never shown.
                if (DoIgnoreParameter(entry))
                {
                    continue;
                }

                (var typeOfControl, object controlData) = _uiBuilder.GetTypeOfControl(entry);
                // The diagnosis pass sets ignoreButtons, so system-command buttons are dropped
                // before the read-only conversion below.
                if (ignoreButtons && typeOfControl == CONTROL_SYSTEM_COMMAND)
                {
                    continue;
                }
                if (setReadOnly)
                {
                    // Every remaining control becomes a label, which makes the view display-only.
                    typeOfControl = CONTROL_LABEL;
                }

                // Without a step there is nowhere to record the entry, so no control is created
                // for it.
                if (configurationStep == null)
                {
                    _crossLogger.Debug($"Configuration step is null for {deviceParameterMenuDto?.MenuId} for parameter {entry.DeviceParameter.Parameter}");
                    continue;
                }
                // Existing entries in the step are matched by parameter name.
                var customDeviceParameterEditEntryDto = configurationStep.Parameters?.Find(x => x.DeviceParameterDto.DeviceParameter.Parameter.Equals(entry.DeviceParameter.Parameter));
                if (typeOfControl == CONTROL_SYSTEM_COMMAND)
                {
                    // System commands are matched by value instead. The lambda replaces a null
                    // Value with an empty string on the stored entry itself as a side effect.
                    customDeviceParameterEditEntryDto = configurationStep.Parameters?.Find(x => { x.DeviceParameterDto.Value ??= string.Empty; return x.DeviceParameterDto.Value.Equals(entry.Value); });

                }

                // A new entry is added to the step and gets a freshly bound control appended to
                // the layout. A matched entry is updated in place, and no new control is added.
                if (customDeviceParameterEditEntryDto == null)
                {
                    // add parameter
                    var newDeviceParameterEditEntryDto = _genericParameterReaderWriterClass.GetParameterEditEntryDto(entry, configurationStep.IndexOfCommandStep);
                    UpdateParameterDto(newDeviceParameterEditEntryDto, typeOfControl, entry);
                    configurationStep.Parameters.Add(newDeviceParameterEditEntryDto);
                    View parameterView = _uiBuilder.GetControlForParameter(typeOfControl, controlData);
                    parameterView.BindingContext = newDeviceParameterEditEntryDto;
                    menuStack?.Children.Add(parameterView);
                }
                else
                {
                    // update parameter
                    UpdateParameterDto(customDeviceParameterEditEntryDto, typeOfControl, entry, true);
                    // Lets controls already bound to this entry refresh from the updated data.
                    customDeviceParameterEditEntryDto.RaisePropertyChange();
                }
            }
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        public virtual void UpdateParameterDto(CustomDeviceParameterEditEntryDto dto, int typeOfControl, DeviceParameterEditEntryDto entry, bool ignoreUpdateOfNewValue = false)
        {
            // The entry becomes the dto's source data in both the add and the update path.
            dto.DeviceParameterDto = entry;
            if (!ignoreUpdateOfNewValue)
            {
                dto.DeviceParameterDto.DeviceParameter.Value = entry.DeviceParameter.Value;
                // On the update path, ignoreUpdateOfNewValue is true, so a pending NewValue is
                // kept instead of being reset to the value read from the device.
                dto.NewValue = entry.DeviceParameter.Value;
            }
            if (typeOfControl == CONTROL_SYSTEM_COMMAND)
            {
                // Each pass resets the tapped flag and attaches a new command that runs
                // OnSystemCommandExecuted.
                dto.IsButtonTapped = false;
                dto.SystemCommand = new Command<CustomDeviceParameterEditEntryDto>(OnSystemCommandExecuted);
            }
        }


        /// <summary>
        /// When UseMock is false, the command is marked as tapped and its value is written
        /// immediately with block parameterization ignored, using the current callback. In mock
        /// mode it only shows a not-supported popup.
        /// </summary>
        private void OnSystemCommandExecuted(CustomDeviceParameterEditEntryDto command)
        {
            if (Plugin.CrossBluetooth.CrossBluetooth.UseMock == false)
            {
                command.IsButtonTapped = true;
                command.NewValue = command.DeviceParameterDto.DeviceParameter.Value;
                WriteParameterValues(IParameterValuesReaderAndWriter, true);
            }
            else
            {
                Util.ShowNotSupportedPopup();
            }
        }

        /// <summary>
        /// Adds one tile per configuration step, in step order, and binds each tile to its step.
        /// Only the identification step's tile is built with its parameters; the others are built
        /// with null.
        /// </summary>
        public virtual void LoadTheOverviewMenu()
        {
            _overviewView = _uiBuilder.GetOverviewMenuStack();
            foreach (ConfigurationStep configurationStep in _parameterConfigurationSingleton.ConfigurationSteps)
            {
                zennetraParameterOverviewTile overviewTile = _uiBuilder.GetOverviewTile(null);
                if (configurationStep.GetNamedId().Equals(IDENTIFICATION_MENU_ID))
                {
                    overviewTile = _uiBuilder.GetOverviewTile(configurationStep.Parameters);
                }
                overviewTile.BindingContext = configurationStep;
                _overviewView.Children.Add(overviewTile);
            }
        }

        /// <summary>
        /// Every menu is scanned but only the diagnosis id is processed, so with duplicates the
        /// last one wins. If the id is absent, _diagnosisView keeps its previous value.
        /// </summary>
        public virtual void LoadTheDiagnosisMenu()
        {
            if (MenuList == null)
            {
                return;
            }
            foreach (var menu in MenuList)
            {
                if (!menu.MenuId.Equals(DIAGNOSIS_MENU_ID))
                {
                    continue;
                }
                StackLayout menuStack = _uiBuilder.GetParentMenuStack(menu.MenuId);
                // Reuses the step built for the diagnosis menu during the main loop when one
                // exists. Its entries are then updated rather than added again.
                var configurationStep = _parameterConfigurationSingleton.ConfigurationSteps?.Find(x => x.ID.Equals(menu.MenuId)) ??
                        _genericParameterReaderWriterClass.GetConfigurationStep(menu.MenuId, menu.Name);
                TraverseMenu(menu, menuStack, configurationStep, true, true);

                if (menuStack.Children.Count > 0)
                {
                    _diagnosisView = _uiBuilder.GetScrollView(menuStack);
                }
                else
                {
                    _diagnosisView = null;
                }
            }

        }

        public Dictionary<DeviceParameterMenuDto, ScrollView> GetParameterMenus()
        {
            // Returns the live dictionary, so later reads and Clean change what the caller holds.
            return ParametersMenuDictionary;
        }

        #endregion

        #region Private methods

        public bool DoesMenuContainsParameters(DeviceParameterMenuDto deviceParameterMenuDto)
        {
            // Counts only entries whose parent is exactly this menu, not entries in its
            // descendants.
            return DeviceParameterEdits.FindAll(x => x.ConversationRule.ParentMenuId.Equals(deviceParameterMenuDto.MenuId)).Count > 0;
        }

        public bool DoIgnoreParameter(DeviceParameterEditEntryDto editEntryDto)
        {
            if (editEntryDto == null)
            {
                // A null entry is treated as not ignored.
                return false;
            }

            var parametersToIgnore = new List<string>
            {
                "V_DetailedDeviceStatus",
                "V_BitCoded_ActiveEvents",
                "V_ParaConfigFaultCollection",
                "V_ErrFlags"
            };

            // Matching is an exact, case-sensitive comparison on DataId.
            return parametersToIgnore.Contains(editEntryDto.DeviceParameter.DataId);
        }

        #endregion

        #region IDisposable

        public void SetCallback(IParameterValuesReaderAndWriter callback)
        {
            // Replaces the callback without starting a read or a write.
            IParameterValuesReaderAndWriter = callback;
        }

        public void Dispose()
        {
            // Only the reader/writer class's observers are disposed; lists and views stay until
            // Clean runs.
            _genericParameterReaderWriterClass.DisposeObservers();
        }

        public List<DeviceParameterDto> GetDeviceParametersDtos()
        {
            // Returns the live list, which the next finished read clears and refills.
            return DeviceParameters;
        }

        #endregion
    }
}
