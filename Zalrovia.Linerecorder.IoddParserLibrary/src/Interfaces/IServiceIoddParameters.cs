/*
 * Declares conversions between three forms of a device's parameters: DeviceParameterDto values,
 * DeviceParameterEditEntryDto entries localized for display, and DeviceParameterExchangeDto raw
 * data. Parameter files as byte arrays and menus complete the set. A round trip can turn raw hex
 * for an index into parameters, parameters into edit entries, an edited entry back into a
 * parameter, and parameters back into raw data. Each call names the device by vendor and device
 * id, and most also by product id.
 */
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Interfaces
{
    public interface IServiceIoddParameters
    {
        List<DeviceParameterEditEntryDto> GetAllParameterEditEntriesByDevice(string vendorId, string deviceId,
            string productId, string locale);

        List<DeviceParameterEditEntryDto> GetParameterEditEntriesByDeviceWithDefaultValues(string vendorId,
            string deviceId, string productId, string locale);

        List<DeviceParameterMenuDto> GetMenusByDevice(string vendorId, string deviceId, string productId,
            string locale);

        /// <summary>
        /// Receives an edit entry list the caller already holds along with the device keys, so the
        /// returned menus can be tied to those entries.
        /// </summary>
        List<DeviceParameterMenuDto> GetMenusByDeviceMatchingToParameterEEs(string vendorId, string deviceId,
            string productId, string locale, List<DeviceParameterEditEntryDto> editEntries);

        List<DeviceParameterEditEntryDto> GetParameterEditEntriesByDeviceAndParameters(string vendorId,
            string deviceId, string productId, string locale, List<DeviceParameterDto> deviceParameters, bool patchWithDefault);
        /// <summary>
        /// Decodes the hex value for one parameter index, and the result is a list, so a single
        /// index can yield several DeviceParameterDto values.
        /// </summary>
        List<DeviceParameterDto> GetParameterByRawValue(int index, string hexValue, string vendorId, string deviceId,
            string productId);
        List<DeviceParameterEditEntryDto> GetEditEntriesByParameters(List<DeviceParameterDto> parameter,
            string vendorId, string deviceId, string productId, string locale);
        DeviceParameterDto GetParameterByParameterEditEntry(DeviceParameterEditEntryDto editEntry, string vendorId,
            string deviceId, string productId);

        List<DeviceParameterExchangeDto> GetRawDataForParameters(List<DeviceParameterDto> parameters, string vendorId,
            string deviceId, string productId);

        /// <summary>
        /// Two export paths produce file bytes: this one from device info plus edit entries, the
        /// next from a single extended search result.
        /// </summary>
        byte[] CreateParameterFileExport(IoddDeviceInfoDto deviceInfo, List<DeviceParameterEditEntryDto> editEntries);
        byte[] CreateParameterFileExportExtended(DeviceSearchExtendedDto oDevice);

        ParameterFileInfoDto GetParametersAndDeviceInfoByParameterFile(byte[] file, string locale);

        /// <summary>
        /// Returns a hierarchical result instead of the flat ParameterFileInfoDto, for a file read
        /// as holding several devices.
        /// </summary>
        HierarchicalParameterFileInfoDto GetParametersAndDeviceInfoByParameterFileForMultipleDevices(byte[] file,
            string locale);

        /// <summary>
        /// Unlike GetParametersAndDeviceInfoByParameterFile, the caller names the device here
        /// instead of receiving device info back.
        /// </summary>
        ParameterFileInfoDto GetParametersByParameterFileForDevice(byte[] file, string vendorId, string deviceId,
            string productId, string locale);

        string GetVendorUrl(string vendorId, string deviceId, string locale);

        /// <summary>
        /// Receives both the old and the new parameter lists plus a defaults flag, and answers with
        /// edit entries rather than parameters.
        /// </summary>
        List<DeviceParameterEditEntryDto> GetEditEntryUpdateByParameters(List<DeviceParameterDto> oldParameterDtos,
            List<DeviceParameterDto> newParameterDtos, string vendorId, string deviceId, string productId, string locale, bool patchWithDefaults);
        List<DeviceParameterDto> GetParameters(string vendorId, string deviceId);
        List<DeviceParameterExchangeDto> GetRawData(string vendorId, string deviceId);
        Dictionary<string, string> GetBlobObjectIDs(string vendorId, string deviceId, string locale);

        Dictionary<int, int> GetParameterIndexLengths(string vendorId, string deviceId,
            bool includeProcessData);

        List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddParameterIndex> ConvertParameterDtoToIoddParameter(string vendorId, string deviceId,
            List<DeviceParameterDto> parameterDtos);
    }
}
