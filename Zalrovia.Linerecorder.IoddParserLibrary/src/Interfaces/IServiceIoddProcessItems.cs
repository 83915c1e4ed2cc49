/*
 * Declares translation between process data hex strings and typed values or items, kept separate
 * for the in and out directions. It also exposes the converter and bit lengths behind that
 * translation. Inputs carry the device keys, a locale and, where needed, the device's current
 * parameters.
 */
using System.Collections.Generic;
using zennetra.Suite.Libraries.IoddProcessDataConverter;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Interfaces
{
    public interface IServiceIoddProcessItems
    {
        List<DeviceProcessValueDto> GetProcessValuesFromProcessDataInHexValue(string hexValue, string vendorId, string deviceId,
            string productId, string locale, List<DeviceParameterDto> parameters);
        List<DeviceProcessValueDto> GetProcessValuesFromProcessDataOutHexValue(string hexValue, string vendorId, string deviceId,
           string productId, string locale, List<DeviceParameterDto> parameters);

        /// <summary>
        /// parameters defaults to null, so callers may omit the current parameter values.
        /// </summary>
        List<DeviceProcessItemDto> GetProcessDataInByDevice(string vendorId, string deviceId, string productId, string locale, List<DeviceParameterDto> parameters = null);
        List<DeviceProcessItemDto> GetProcessDataOutByDevice(string vendorId, string deviceId, string productId,
            string locale, List<DeviceParameterDto> parameters = null);

        /// <summary>
        /// Works in the opposite direction from the hex decoders, building one hex string from a
        /// list of items; unlike them it takes no productId.
        /// </summary>
        string GetHexForProcessValues(string vendorId, string deviceId, string locale, List<DeviceProcessItemDto> processItems);
        IoddProcessDataConverter GetProcessDataConverter(string vendorId, string deviceId, string locale, List<DeviceParameterDto> parameters, DeviceProcessItemDto.TransmissionType transmissionType);
        /// <summary>
        /// Returns int?, so a device may yield no length.
        /// </summary>
        int? GetProcessDataInBitlength(string vendorId, string deviceId);
        int? GetProcessDataOutBitlength(string vendorId, string deviceId);
    }
}
