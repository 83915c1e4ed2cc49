/*
 * Adapts parameter reading, parameter writing and device onboarding for the devices that the
 * SpecialDevicesHandling checks single out, and leaves data for every other device as it came from
 * the IODD. Parameter lists and product ids come from the shared IoddFilesManager parser lookup.
 * Each special case is gated on SpecialDevicesHandling predicates, and the rewrite itself is
 * delegated to that class's handler methods.
 */
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices;

namespace Zalrovia.Linerecorder.IoddParserLibrary
{
    internal class ServiceIoddCommunication : IServiceIoddCommunication
    {
        private LibraryOptions options;

        public void UpdateOptions(LibraryOptions options)
        {
            this.options = options;
        }
        

        /// <summary>
        /// The parameter list comes from the setup device's ids: the parser is looked up by
        /// product, device and vendor id, in that order, with the locale converted to a culture.
        /// The decision to rewrite the list is made from the device that is actually connected,
        /// judged by its vendor id, device id and firmware revision. Both the reading check and the
        /// device-type check must pass before the handler runs.
        /// </summary>
        public List<DeviceParameterDto> PrepareParametersForOnlineReading(IoddDeviceInfoDto currentConnectedDevice, string setupDeviceVendorId, string setupDeviceDeviceId,
                                                                             string setupDeviceProductId, string setupDeviceFirmware, string locale)
        {
            List<DeviceParameterDto> availableDeviceParameters = IoddFilesManager
                                                                     .GetInstance().GetIoddParserInstanceThreadSafe(setupDeviceProductId, setupDeviceDeviceId,
                                                                                                                    setupDeviceVendorId,
                                                                                                                    ServiceIoddParameters.generateCultureInfo(locale))
                                                                     .getParameters();

            // special handling for devices that need it
            if (SpecialDevicesHandling.deviceNeedsSpecialHandlingForParameterReading(currentConnectedDevice.VendorId, currentConnectedDevice.DeviceId,
                                                                                        currentConnectedDevice.FirmwareRevision) && SpecialDevicesHandling.isZennetraKq6Device(currentConnectedDevice.VendorId, currentConnectedDevice.DeviceId))
            {
                List<DeviceParameterDto> specialHandlingParams = SpecialDevicesHandling.doSpecialHandlingForReadingDeviceZennetraKq6(currentConnectedDevice,
                                                                                                                               setupDeviceVendorId,
                                                                                                                               setupDeviceDeviceId,
                                                                                                                               setupDeviceFirmware,
                                                                                                                               availableDeviceParameters);

                // A null result from the handler means the list parsed from the IODD is returned
                // as it was.
                if (specialHandlingParams != null) availableDeviceParameters = specialHandlingParams;
            }

            return availableDeviceParameters;
        }



        /// <summary>
        /// Only a device that needs writing handling and also passes the device-type check gets a
        /// rewritten list. For every other device, the same list object passed in is returned
        /// unchanged.
        /// </summary>
        public List<DeviceParameterEditEntryDto> PrepareParametersForOnlineWriting(string vendorId, string deviceId, string productId, string firmware, string locale, List<DeviceParameterEditEntryDto> editEntries)
        {
            if (SpecialDevicesHandling.deviceNeedsSpecialHandlingForParameterWriting(vendorId, deviceId, firmware) && SpecialDevicesHandling.isZennetraKq6Device(vendorId, deviceId))
            {
                return SpecialDevicesHandling.doSpecialHandlingForWritingDeviceZennetraKq6(vendorId, deviceId, productId, firmware, locale, editEntries);
            }
            return editEntries;
        }


        /// <summary>
        /// Returns how long the caller should wait after writing: 5000 ms (five seconds) for
        /// devices flagged by SpecialDevicesHandling, otherwise 0.
        /// </summary>
        public int NeedsPauseAfterOnlineWritingInMilliSeconds(string vendorId, string deviceId)
        {
            if (SpecialDevicesHandling.deviceNeedsPauseAfterWritingSystemCommand(vendorId, deviceId))
            {
                return 5000;
            }

            return 0;
        }
       
        public IoddDeviceInfoDto PrepareDeviceOnboarding(IoddDeviceInfoDto deviceInfo)
        {
            // Special handling for pF devices
            if (!deviceInfo.HasProductId())
            {
                // Fills a missing product id with any product listed in the IODD found by device
                // and vendor id alone, with no culture. Any failure in the lookup or in reading a
                // product id is swallowed, which leaves the product id as it was so onboarding can
                // continue.
                try
                {
                    IoddParser ioddParser = IoddFilesManager
                                                .GetInstance().GetIoddParserInstanceThreadSafe(null, deviceInfo.DeviceId, deviceInfo.VendorId, null);
                    deviceInfo.ProductId = ioddParser.GetAnyProductId();
                }
                catch
                {
                }
            }

            // manipulate device information if needed for board supporting way
            if (SpecialDevicesHandling.deviceNeedsSpecialHandlingForInformation(deviceInfo.VendorId, deviceInfo.DeviceId))
            {
                // Changes the passed object in place. The method always returns the same instance
                // it received, whether or not anything was changed.
                SpecialDevicesHandling.manipulateDeviceInformation(deviceInfo);
            }

            // if all didnt work, dont touch the deviceInfo, simple return it back
            return deviceInfo;
        }
    }
}
