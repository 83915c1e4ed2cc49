/*
 * Builds the cockpit's process-parameter models for one device, given vendor and device ids, a
 * locale and its edit entries.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.POC_Area.PageModels;
using System.Collections.Generic;

namespace DrateMex.Services.CockpitParameters
{
    public interface ICockpitParametersProvider
    {
        List<CockpitProcessValuePage.ProcessParameterModel> GetCockpitParameterModels(string deviceId, string vendorId, string locale, List<DeviceParameterEditEntryDto> editEntryDtos);
    }
}
