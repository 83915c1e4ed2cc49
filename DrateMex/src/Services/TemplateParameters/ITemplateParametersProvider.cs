/*
 * Contract for the template-driven parameter provider: given vendor, device and product ids and a
 * locale, it reads and writes values through an IParameterValuesReaderAndWriter callback. It
 * exposes menu, overview, diagnosis and simulation views and cockpit process parameters, and lets
 * callers get, replace or reset the DeviceDto, including its simulation values.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.ParameterizationConfiguration;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DrateMex.Services.TemplateParameters
{
    public interface ITemplateParametersProvider
    {
        /// <summary>
        /// Returns an ITemplateParametersProvider, so further calls can be chained directly onto
        /// device setup.
        /// </summary>
        ITemplateParametersProvider InitDeviceDetails(string vendorId, string deviceId, string productId,
            string locale);
        void ReadParameterValues(IParameterValuesReaderAndWriter callback);
        void WriteParameterValues(IParameterValuesReaderAndWriter callback,
            bool ignoreBlockParameterization = false);
        Dictionary<ParameterMenuDto, View> GetParameterMenus();
        List<DeviceParameterDto> GetDeviceParametersDtos();
        void SetCallback(IParameterValuesReaderAndWriter callback);
        View GetOverviewView();
        View GetDiagnosisView();
        View GetSimulationMenuView();
        void Clean();
        void Dispose();
        List<ProcessParameterModel> GetCockpitParameters();
        DeviceDto GetDeviceDto();
        void SetDeviceDto(DeviceDto deviceDto);
        void ResetDeviceDtoParameterValues();
        void ResetSimulationDeviceDtoParameterValues();
        List<int> GetErroneousParametersPageIndices();
        bool IsBLOBFunctionalitySupported();
        void CancelRead();
        /// <summary>
        /// Looks up a device info value by integer index; ITemplateParametersProviderHelper
        /// declares the same method.
        /// </summary>
        string GetDeviceInfoParameterValue(int index);
    }
}
