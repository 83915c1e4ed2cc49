/*
 * Connects device-facing parameter services to a UI-facing callback for one device. A read gathers
 * the raw exchange data and capability list for the stored vendor, device and product ids and
 * hands them to the generic reader/writer with this instance as its listener. When that listener
 * is told the read is done, the helper is initialized and cockpit parameters are forwarded to the
 * stored callback. Writes, and button clicks raised by the helper, send exchange data back the
 * same way. Call InitDeviceDetails first, since every read and write uses the ids it stores; a
 * static lock and a static flag are shared with all other instances.
 */
namespace DrateMex.Services.TemplateParameters;

using System;
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using DrateMex.Classes;
using DrateMex.Classes.GenericParameterization;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.Utility;
using DrateMex.Interfaces;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Resources.Localization;
using DrateMex.Services.CockpitParameters;
using Plugin.CrossLogger;
using Xamarin.Forms;

public class TemplateParametersProvider : ITemplateParametersProvider, IGenericParameterReaderWriter
{
    /// <summary>
    /// Static, so it is shared by every instance: finishing a read and resetting parameter values
    /// never run at the same time.
    /// </summary>
    public static readonly object ParameterReadLock = new();
    /// <summary>
    /// Static and public, so one value is shared by every instance. Writes, button clicks and
    /// reported errors set it to true, and only a blink start or stop button sets it to false.
    /// </summary>
    public static bool _needToDoReadFunction = true;
    /// <summary>
    /// A clicked button's default value is compared with these two codes; writing either one leaves
    /// _needToDoReadFunction false.
    /// </summary>
    const string BLINKSTARTCODE = "222";
    const string BLINKSTOPCODE = "223";
    private readonly ITemplateParametersProviderHelper _templateParametersProviderHelper;

    private readonly ICockpitParametersProvider _cockpitParametersProvider;
    private readonly IServiceIoddParameters _serviceIoddParameters;
    private readonly IServiceIoddInfo _serviceIoddInfo;
    private readonly IGenericParameterReaderWriterClass _genericParameterReaderWriterClass;
    private readonly IParameterConfigurationSingleton _parameterConfigurationSingleton;
    private readonly ICrossLogger _crossLogger;
    private string _vendorId;
    private string _deviceId;
    private string _productId;
    private string _locale;

    public TemplateParametersProvider(
        ITemplateParametersProviderHelper templateParametersProviderHelper,
        ICockpitParametersProvider cockpitParametersProvider,
        IServiceIoddParameters serviceIoddParameters,
        IServiceIoddInfo serviceIoddInfo,
        IGenericParameterReaderWriterClass genericParameterReaderWriterClass,
        IParameterConfigurationSingleton parameterConfigurationSingleton,
        ICrossLogger crossLogger)
    {
        _templateParametersProviderHelper = templateParametersProviderHelper;
        _cockpitParametersProvider = cockpitParametersProvider;
        _serviceIoddParameters = serviceIoddParameters;
        _serviceIoddInfo = serviceIoddInfo;
        _genericParameterReaderWriterClass = genericParameterReaderWriterClass;
        _parameterConfigurationSingleton = parameterConfigurationSingleton;
        _crossLogger = crossLogger;
        // Gives the helper a reference back to this provider as soon as it is built, before any
        // device details are set.
        _templateParametersProviderHelper.SetTemplateProvider(this);
    }
    
    /// <summary>
    /// Replaced by each ReadParameterValues, WriteParameterValues or SetCallback call. Most
    /// listener methods below forward to it without a null check, so it must be set before the
    /// reader/writer reports back.
    /// </summary>
    private IParameterValuesReaderAndWriter _parameterValuesReaderWriterCallBack { get; set; }

    private DeviceDto _deviceDto { get; set; }

    /// <summary>
    /// Returns this so that device setup can be chained with a read or write call.
    /// </summary>
    public ITemplateParametersProvider InitDeviceDetails(string vendorId, string deviceId, string productId,
        string locale)
    {
        this._vendorId = vendorId;
        this._deviceId = deviceId;
        this._productId = productId;
        this._locale = locale;
        InitializeDeviceDto();

        return this;
    }

    public void ReadParameterValues(IParameterValuesReaderAndWriter callback)
    {
        _parameterValuesReaderWriterCallBack = callback;

        try
        {
            List<DeviceParameterExchangeDto> deviceParameterExchangeDtos =
                _serviceIoddParameters.GetRawData(_vendorId, _deviceId);
            
            List<string> deviceCapabilities = _serviceIoddInfo.GetDeviceCapabilities(_vendorId, _deviceId, _productId);

            // Passed by ref so the helper can add device-info entries to the list before the read
            // starts, or replace the list.
            _templateParametersProviderHelper.AddDeviceInfoExchangeParameters(ref deviceParameterExchangeDtos);

            _genericParameterReaderWriterClass.ReadParameterValues(deviceParameterExchangeDtos, deviceCapabilities,
                    this);
        }
        catch (Exception e)
        {
            _crossLogger.Error(e.Message);
            _parameterValuesReaderWriterCallBack.OnErrorOcurred(new ErrorCodes()
            {
                ErroMessage = "Error occurred while loading parameters from IODD",
                ErrorCode = ErrorCodes.ERROR_OCCURRED_WHILE_PARSING_IODD
            });
            return;
        }
        
    }

    public void CancelRead()
    {
       _genericParameterReaderWriterClass.CancelRead();
    }   

    /// <summary>
    /// ignoreBlockParameterization is passed unchanged to the generic writer. Unlike a read, the
    /// exchange data comes from the configuration singleton, so the values written are the
    /// configured ones rather than raw IODD data.
    /// </summary>
    public void WriteParameterValues(IParameterValuesReaderAndWriter callback, bool ignoreBlockParameterization = false)
    {
        _needToDoReadFunction = true;
        _parameterValuesReaderWriterCallBack = callback;

        List<DeviceParameterExchangeDto> deviceParameterExchangeDtos =
            _parameterConfigurationSingleton.GetParameterExchangeDtosForJSOnBuilder(_vendorId, _deviceId, _productId, false);
        
        List<string> deviceCapabilities =
            _serviceIoddInfo.GetDeviceCapabilities(_vendorId, _deviceId, _productId);

       _genericParameterReaderWriterClass.WriteParameterValues(deviceParameterExchangeDtos, deviceCapabilities,
            this, ignoreBlockParameterization);
    }

    /// <summary>
    /// Called by the generic reader when a read ends. A null list means the sensor data could not
    /// be converted and is reported as an error.
    /// </summary>
    public void FinishedReadingParameterValues(List<DeviceParameterExchangeDto> deviceParameterExchangeDtos)
    {
        lock (ParameterReadLock)
        {
            if (deviceParameterExchangeDtos != null)
            {
                _templateParametersProviderHelper.InitDeviceDetails(_vendorId, _deviceId, _productId, _locale);

                // Each handler is removed before it is added, so repeated reads leave exactly one
                // subscription per event instead of stacking duplicates.
                _templateParametersProviderHelper.UpdateViewEventHandler -= UpdateView;
                _templateParametersProviderHelper.UpdateViewEventHandler += UpdateView;

                _templateParametersProviderHelper.ButtonClickedEventHandler -= OnButtonClicked;
                _templateParametersProviderHelper.ButtonClickedEventHandler += OnButtonClicked;
                
                InitializeDeviceDto();

                // Must run before GetCockpitParameters, which builds its result from the helper's
                // DeviceParameterEdits.
                _templateParametersProviderHelper.Init(deviceParameterExchangeDtos);

                _parameterValuesReaderWriterCallBack.FinishedReadingParameterValues(string.Empty,
                    GetCockpitParameters());
            }
            else
            {
                _parameterValuesReaderWriterCallBack.OnErrorOcurred(new ErrorCodes()
                {
                    ErroMessage = "Error occurred while converting the data received from sensor",
                    ErrorCode = ErrorCodes.ERROR_OCCURRED_WHILE_PARSING_IODD
                });
                return;
            }
        }
    }

    /// <summary>
    /// Virtual, so a subclass can replace the setup. It registers the provider resolved from the
    /// service container, which is not necessarily this instance.
    /// </summary>
    public virtual void InitializeDeviceDto()
    {
        IODDParserUtil.Instance.SetTemplateParameterProvider(ServiceProvider.Resolve<ITemplateParametersProvider>());
        IODDParserUtil.Instance.InitializeJSONDto(_deviceId);
    }

    /// <summary>
    /// Handles only data whose runtime type is exactly ReferencedDataModel; subclasses and other
    /// payloads are ignored. It copies the parameter's default value into its value, clears the
    /// tapped flag and writes that single parameter with block parameterization ignored.
    /// </summary>
    void OnButtonClicked(object sender, EventArgs e)
    {
        _needToDoReadFunction = true;
        if (e is SingleDataEventArgs eventClickedArgs)
        {
            if (eventClickedArgs.Data is not null &&
                eventClickedArgs.Data.GetType() == typeof(ReferencedDataModel))
            {
                ReferencedDataModel clickedData = eventClickedArgs.Data as ReferencedDataModel;
                List<DeviceParameterDto> writeData = new();
                clickedData.DeviceParameterDto.DeviceParameter.Value = clickedData.DeviceParameterDto.DefaultValue;
                clickedData.IsButtonTapped = false;
                writeData.Add(clickedData.DeviceParameterDto.DeviceParameter);

                List<DeviceParameterExchangeDto> deviceParameterExchangeDtos =
                    _serviceIoddParameters.GetRawDataForParameters(writeData, _vendorId, _deviceId, _productId);

                List<string> deviceCapabilities =
                    _serviceIoddInfo.GetDeviceCapabilities(_vendorId, _deviceId, _productId);

                // Blink start and stop writes are the only clicks that clear the flag. Every other
                // button leaves it true from the first line of this method.
                if (clickedData.DeviceParameterDto.DefaultValue.Equals(BLINKSTARTCODE) || clickedData.DeviceParameterDto.DefaultValue.Equals(BLINKSTOPCODE))
                {
                    _needToDoReadFunction = false;
                }

                _genericParameterReaderWriterClass.WriteParameterValues(deviceParameterExchangeDtos, deviceCapabilities,
                    this, true);
            }
        }
    }
    
    public void FinsihedWritingParameterValues()
    {
        _parameterValuesReaderWriterCallBack.FinsihedWritingParameterValues();
    }

    /// <summary>
    /// Pushes freshly built cockpit parameters to the callback whenever the helper raises this
    /// event with SingleDataEventArgs; any other argument type is ignored.
    /// </summary>
    private void UpdateView(object sender, EventArgs args)
    {
        if (args != null && args is SingleDataEventArgs eventNameChanged)
        {
            _parameterValuesReaderWriterCallBack.FinishedReadingParameterValues(string.Empty,
                GetCockpitParameters());
        }
    }

    public List<DeviceParameterDto> GetDeviceParametersDtos()
    {
        return _templateParametersProviderHelper.DeviceParameters;
    }
    
    public View GetDiagnosisView()
    {
        return _templateParametersProviderHelper.LoadTheDiagnosisMenu();
    }
    
    public View GetOverviewView()
    {
        return _templateParametersProviderHelper.LoadTheOverviewMenu();
    }

    public View GetSimulationMenuView()
    {
        return _templateParametersProviderHelper.LoadSimulationMenu();
    }

    public Dictionary<ParameterMenuDto, View> GetParameterMenus()
    {
        return _templateParametersProviderHelper.ParametersMenuDictionary;
    }
    
    /// <summary>
    /// Replaces the error's message with a localized block-parameterization text or with the names
    /// of the failed parameters. Example: failed ids "5" and "7", where only 5 matches an edit
    /// named "Range", give the message "Range". Each id must be numeric text, since it is parsed
    /// with int.Parse.
    /// </summary>
    public void OnErrorOcurred(ErrorCodes error)
    {
        string errorMessage = "";

        if (error != null)
        {
            if (error.IsBlockParameterizationError)
            {
                errorMessage = cmnLocalization.pvrResource.TxtBlockParametrizationErrorMessage;
            }
            else if (error.FailedCommandIds != null)
            {
                foreach (string commandId in error.FailedCommandIds)
                {
                    string parameterName = _templateParametersProviderHelper.DeviceParameterEdits?.Find(x =>
                        x?.DeviceParameter?.ParamIndex == int.Parse(commandId))?.Name;
                    
                    if (parameterName != null)
                    {
                        errorMessage = string.IsNullOrEmpty(errorMessage) ? parameterName : errorMessage + ", " + parameterName;
                    }
                }
            }

            // If no name matched, the original message from the reader/writer is kept.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                error.ErroMessage = errorMessage;
            }

            _needToDoReadFunction = true;
            _parameterValuesReaderWriterCallBack.OnErrorOcurred(error);
        }
        else
        {
            // A null error is only logged, and the callback is not notified.
            _crossLogger.Warn("Error occurred while writing the error");
        }
    }

    public void OnProgressUpdated(int progress)
    {
        _parameterValuesReaderWriterCallBack.OnProgressUpdated(progress);
    }

    public void SetCallback(IParameterValuesReaderAndWriter callback)
    {
        _parameterValuesReaderWriterCallBack = callback;
    }

    public void StartedReadingParameterValues()
    {
        _parameterValuesReaderWriterCallBack.StartedReadingParameterValues();
    }

    public void StartedWritingParameterValues()
    {
        _parameterValuesReaderWriterCallBack.StartedWritingParameterValues();
    }

    public void Clean()
    {
        _templateParametersProviderHelper.Clean();
    }

    public void Dispose()
    {
        _genericParameterReaderWriterClass.DisposeObservers();
    }
    
    /// <summary>
    /// Resets the values in every parameter menu and in the referenced parameters. With no device
    /// dto set, it only logs.
    /// </summary>
    public void ResetDeviceDtoParameterValues()
    {
        lock (ParameterReadLock)
        {
            if (_deviceDto != null)
            {
                if (_deviceDto.ParametersMenuDtos != null)
                {
                    foreach (var parameterMenu in _deviceDto.ParametersMenuDtos)
                    {
                        _templateParametersProviderHelper.ResetParameters(parameterMenu.ParameterDtos);
                    }
                }

                _templateParametersProviderHelper.ResetReferenceParameters(_deviceDto.ReferencedParameters);
            }
            else
            {
                _crossLogger.Info("Device dto is null");
            }
        }
    }

    /// <summary>
    /// Resets only the simulation menu's parameters; a missing menu or parameter list is skipped
    /// without logging.
    /// </summary>
    public void ResetSimulationDeviceDtoParameterValues()
    {
        lock (ParameterReadLock)
        {
            if (_deviceDto != null)
            {
                if (_deviceDto.SimulationMenu != null)
                {
                    if (_deviceDto.SimulationMenu.ParameterDtos != null)
                        _templateParametersProviderHelper.ResetParameters(_deviceDto.SimulationMenu.ParameterDtos);
                }
            }
            else
            {
                _crossLogger.Info("Device dto is null");
            }
        }
    }

    public List<ProcessParameterModel> GetCockpitParameters()
    {
        // The device id comes before the vendor id here, which is the reverse of the order used by
        // the IODD services.
        return _cockpitParametersProvider.GetCockpitParameterModels(_deviceId, _vendorId, _locale, _templateParametersProviderHelper.DeviceParameterEdits);
    }

    public DeviceDto GetDeviceDto()
    {
        return _deviceDto;
    }


    /// <summary>
    /// Keeps the helper's copy of the device dto the same as this one.
    /// </summary>
    public void SetDeviceDto(DeviceDto deviceDto)
    {
        _deviceDto = deviceDto;
        _templateParametersProviderHelper.SetDeviceDto(deviceDto);
    }
    
    /// <summary>
    /// Returns each ConfigurationStepId once, in the order first seen, skipping entries with no
    /// menu id and those in the "simulation" menu. Example: steps 2, 2 and 4, where 4 is a
    /// simulation entry, give [2].
    /// </summary>
    public List<int> GetErroneousParametersPageIndices()
    {
        List<int> erroneousParameterPageIndices = [];

        foreach (ReferencedDataModel erroneousParameter in _templateParametersProviderHelper.ErroneousParameters)
        {
            if (!erroneousParameterPageIndices.Contains(erroneousParameter.ConfigurationStepId) &&
                !string.IsNullOrEmpty(erroneousParameter.ParameterMenuId) &&
                !erroneousParameter.ParameterMenuId.Equals("simulation"))
                erroneousParameterPageIndices.Add(erroneousParameter.ConfigurationStepId);
        }

        return erroneousParameterPageIndices;
    }

    /// <summary>
    /// Fetches the capabilities again on every call. The check is an exact, case-sensitive match on
    /// "blob", and a null list gives false.
    /// </summary>
    public bool IsBLOBFunctionalitySupported()
    {
        List<string> deviceCapabilities =
            _serviceIoddInfo.GetDeviceCapabilities(_vendorId, _deviceId, _productId);

        if (deviceCapabilities != null && deviceCapabilities.Contains("blob"))
            return true;
        return false;
    }

    public string GetDeviceInfoParameterValue(int index)
    {
        return _templateParametersProviderHelper.GetDeviceInfoParameterValue(index);
    }
}
