/*
 * Contract for a provider that is set up with vendor, device and product ids plus a locale, then
 * reads and writes parameter values through an IParameterValuesReaderAndWriter callback and
 * supplies menus, an overview and a diagnosis view.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DrateMex.Services.GenericParameters
{
    public interface IGenericParametersProvider
    {
        /// <summary>
        /// Returns an IGenericParametersProvider, so further calls can be chained directly onto
        /// device setup.
        /// </summary>
        IGenericParametersProvider InitDeviceDetails(string vendorId, string deviceId, string productId,
            string locale);
        void ReadParameterValues(IParameterValuesReaderAndWriter callback);
        void WriteParameterValues(IParameterValuesReaderAndWriter callback,
            bool ignoreBlockParameterization = false);
        Dictionary<DeviceParameterMenuDto, ScrollView> GetParameterMenus();
        List<DeviceParameterDto> GetDeviceParametersDtos();
        void SetCallback(IParameterValuesReaderAndWriter callback);
        View GetOverviewView();
        View GetDiagnosisView();
        void Clean();
        void Dispose();
    }
}
