using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Interfaces
{
    public interface IServiceIoddCommunication
    {
        List<DeviceParameterDto> PrepareParametersForOnlineReading(IoddDeviceInfoDto currentConnectedDevice, string setupDeviceVendorId, string setupDeviceDeviceId,
                                                                   string setupDeviceProductId, string setupDeviceFirmware, string locale);
        List<DeviceParameterEditEntryDto> PrepareParametersForOnlineWriting(string vendorId, string deviceId, string productId, string firmware, string locale, List<DeviceParameterEditEntryDto> editEntries);
        int NeedsPauseAfterOnlineWritingInMilliSeconds(string vendorId, string deviceId);
        IoddDeviceInfoDto PrepareDeviceOnboarding(IoddDeviceInfoDto deviceInfo);
    }
}
