/*
 * Decides whether a parsed device definition may be removed from the catalog: IsRemoveable returns
 * true unless one of three checks matches. Each check applies only when
 * IoddParser.isZennetraDevice accepts the definition's vendor id. A check matches if any of the
 * definition's short-info entries matches, so a single hit among several devices blocks removal.
 */
using System;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;

namespace Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices
{
    internal abstract class RemovableCatalogDevices
    {
        public static bool IsRemoveable(IoddDefinitionInfoDto definition)
        {
            return !IsZENNETRAGateway(definition) && !IsMemoryPlug(definition) && !IsZennetraFlowDeviceWithDoubleAnalogOutput(definition);
        }

        private static bool IsZENNETRAGateway(IoddDefinitionInfoDto definition)
        {
            if (IoddParser.isZennetraDevice(definition.vendorId))
            {
                // Entries with a null ProductId are skipped; any product id starting with AL1
                // counts as a match.
                return definition.DeviceShortInfoList.Any(x => x.ProductId != null && x.ProductId.StartsWith("AL1"));
            }
            return false;
        }

        private static bool IsMemoryPlug(IoddDefinitionInfoDto definition)
        {
            if (IoddParser.isZennetraDevice(definition.vendorId))
            {
                return definition.DeviceShortInfoList.Any(x => x.DeviceId.Equals("288"));
            }
            return false;
        }

        private static bool IsZennetraFlowDeviceWithDoubleAnalogOutput(IoddDefinitionInfoDto definition)
        {
            if (IoddParser.isZennetraDevice(definition.vendorId))
            {
                return definition.DeviceShortInfoList.Any(x => IsZennetraFlowDeviceWithDoubleAnalogOutput(x.ProductId));
            }
            return false;
        }

        /// <summary>
        /// A product id needs one of the prefixes SA6, SM2 or SM9 and a final 4. SA6004 matches,
        /// while SA6000 and SX1004 do not; null or empty gives false.
        /// </summary>
        private static bool IsZennetraFlowDeviceWithDoubleAnalogOutput(string productId)
        {
            if (!String.IsNullOrEmpty(productId))
            {
                return (productId.StartsWith("SA6") && productId.EndsWith("4")) ||
                        (productId.StartsWith("SM2") && productId.EndsWith("4")) ||
                        (productId.StartsWith("SM9") && productId.EndsWith("4"));
            }
            return false;
        }
    }
}
