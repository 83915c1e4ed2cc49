/*
 * Reads from the IODD of the connected IO-Link device what the recording settings need: the size
 * of its process data (in), in whole bytes.
 */
using System.Threading.Tasks;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using Zalrovia.Linerecorder.IoddParserLibrary;

namespace DrateMex.PageModels.Common
{
    public class GetDeviceParametersHelper
    {
        public Task<int> GetPDBytesSize()
        {
            return Task.Run(() =>
            {
                int? bitLength = IoddServiceFactory.GetInstance().GetIoddServiceProcessItems()
                    .GetProcessDataInBitlength(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString());
                return ((bitLength ?? 0) + 7) / 8;
            });
        }
    }
}
