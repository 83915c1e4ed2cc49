/*
 * Turns an IODD 1.1 process-data definition into a flat list of DeviceProcessItemDto entries for
 * one transmission direction. The public getDeviceProcessItem picks ProcessDataIn or
 * ProcessDataOut and hands it to the private overload. That overload fills a template entry with
 * the direction, data id, bit length and localized name, then lets the inherited processItem
 * expand it. When the expansion adds nothing, the template alone is returned.
 */
using System;
using System.Collections.Generic;

using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    internal class ProcessDto_1_1 : AbstractProcessDto_1_1
    {
        /// <summary>
        /// The wrapped process-data element; the constructor rejects null, so it is never null
        /// afterwards.
        /// </summary>
        private ProcessDataT mProcessData;

        public ProcessDto_1_1(IoddDeviceDto_1_1 pIoddDeviceDto, ProcessDataT pProcessData)
        {
            // Only the process data is checked; a null device DTO is stored and would fail only
            // when a name is translated.
            if (pProcessData == null)
            {
                throw new Exception("null value not allowed.");
            }

            mProcessData = pProcessData;
            mIoddDeviceDto = pIoddDeviceDto;
        }

        /// <summary>
        /// Returns an empty list when the requested side is absent or the direction is neither
        /// incoming nor outgoing.
        /// </summary>
        public List<DeviceProcessItemDto> getDeviceProcessItem(DeviceProcessItemDto.TransmissionType pTransmissionType, String pLocale)
        {
            List<DeviceProcessItemDto> lResult = new List<DeviceProcessItemDto>();

            if (pTransmissionType == DeviceProcessItemDto.TransmissionType.incoming)
            {
                if (mProcessData.ProcessDataIn != null)
                {
                    lResult.AddRange(getDeviceProcessItem(DeviceProcessItemDto.TransmissionType.incoming, mProcessData.ProcessDataIn, pLocale));
                }
            } else if (pTransmissionType == DeviceProcessItemDto.TransmissionType.outgoing)
            {
                if (mProcessData.ProcessDataOut != null)
                {
                    lResult.AddRange(getDeviceProcessItem(DeviceProcessItemDto.TransmissionType.outgoing, mProcessData.ProcessDataOut, pLocale));
                }
            }

            return lResult;
        }

        private List<DeviceProcessItemDto> getDeviceProcessItem(DeviceProcessItemDto.TransmissionType pTransmissionType, ProcessDataItemT pProcessDataItem, String pLocale)
        {
            List<DeviceProcessItemDto> lResult = new List<DeviceProcessItemDto>();
            DeviceProcessItemDto lTmpDeviceProcessItemDto = new DeviceProcessItemDto();
            lTmpDeviceProcessItemDto.ProcessTransmissionType = pTransmissionType;
            // The container id is only a fallback; it is replaced by the id of the side matching
            // the direction, which the public overload has already checked for null.
            lTmpDeviceProcessItemDto.DataId = mProcessData.id;

            if ((pTransmissionType == DeviceProcessItemDto.TransmissionType.incoming) && (mProcessData.ProcessDataIn != null))
            {
                lTmpDeviceProcessItemDto.DataId = mProcessData.ProcessDataIn.id;
            } else if ((pTransmissionType == DeviceProcessItemDto.TransmissionType.outgoing) && (mProcessData.ProcessDataOut != null))
            {
                lTmpDeviceProcessItemDto.DataId = mProcessData.ProcessDataOut.id;
            }

            lTmpDeviceProcessItemDto.BitLength = pProcessDataItem.bitLength;

            if (pProcessDataItem.Name != null)
            {
                lTmpDeviceProcessItemDto.Name = pProcessDataItem.Name.textId;
                // With no Name element, both Name and TranslatedName stay unset.
                lTmpDeviceProcessItemDto.TranslatedName = mIoddDeviceDto.getLocalizedText(pLocale, lTmpDeviceProcessItemDto.Name);
            }
            lTmpDeviceProcessItemDto.BitLength = pProcessDataItem.bitLength;
            processItem(lResult, lTmpDeviceProcessItemDto, pProcessDataItem.Item, pLocale);
            // An empty expansion falls back to the template itself, so this method never returns
            // an empty list.
            if (lResult.Count == 0)
            {
                lResult.Add(lTmpDeviceProcessItemDto);
            }

            return lResult;
        }

        public ProcessDataT getObject()
        {
            return mProcessData;
        }
    }
}
