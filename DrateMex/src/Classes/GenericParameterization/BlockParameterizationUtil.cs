/*
 * Names the command strings and hex codes used to frame block parameterization reads and writes,
 * and offers a lookup that decides from a device's capability list whether that framing is used at
 * all.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace DrateMex.Classes.GenericParameterization
{
    internal class BlockParameterizationUtil
    {
        internal const int BLOCK_PARAMETERIZATION_INDEX = 2;
        /// <summary>
        /// These names become the CommandName of each start or end request, and responses are
        /// routed by comparing CommandName against them.
        /// </summary>
        internal const string READ_START = "blockParameterizationReadStart";
        internal const string READ_END = "blockParameterizationReadEnd";
        internal const string READ_END_WO_CALLBACK = "blockParameterizationReadEndWoCallback";
        internal const string WRITE_START = "blockParameterizationWriteStart";
        internal const string WRITE_END = "blockParameterizationWriteEnd";
        internal const string WRITE_END_WO_CALLBACK = "blockParameterizationWriteEndWoCallback";
        internal const string ACTIVATE_DATA_STORAGE = "activateDataStorage";
        internal const string ABORT = "abort";
        /// <summary>
        /// Each hex value is sent as the write data of the command whose name it is paired with,
        /// such as READ_START_HEX_VALUE with READ_START.
        /// </summary>
        internal const string READ_START_HEX_VALUE = "01";
        internal const string READ_END_HEX_VALUE = "02";
        internal const string WRITE_START_HEX_VALUE = "03";
        internal const string WRITE_END_HEX_VALUE = "04";
        internal const string ACTIVATE_DATA_STORAGE_HEX_VALUE = "05";
        internal const string ABORT_HEX_VALUE = "06";
        internal const string BLOCK_PARAMETERIAZATION_KEY = "block-parametrization";
        internal const string DATA_STORAGE_KEY = "data-storage";

        /// <summary>
        /// Matches the requested capability by exact, case-sensitive string equality against each
        /// entry. A null list gives false, so a device with no reported capabilities runs the plain
        /// per-parameter flow.
        /// </summary>
        internal static bool DoesDeviceSupportRequestedCapability(List<string> deviceCapabilities, string requestedCapability)
        {
            if (deviceCapabilities != null)
            {
                if (deviceCapabilities.Find(x => x.Equals(requestedCapability)) != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
    }
}
