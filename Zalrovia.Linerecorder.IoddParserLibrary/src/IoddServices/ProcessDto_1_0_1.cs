/*
 * Wraps one process data definition and turns its incoming or outgoing item into
 * DeviceProcessItemDto objects. The public getDeviceProcessItem picks ProcessDataIn or
 * ProcessDataOut by transmission type and delegates to the private overload. That overload fills a
 * base DTO and passes it, with the item's content, to processItem.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System;
using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    ///  class for process data.
    /// </summary>
    internal class ProcessDto_1_0_1 : AbstractProcessDto_1_0_1
    {

        #region Members

        /// <summary>
        /// Never null after construction, because the constructor rejects null.
        /// </summary>
        private IoddObjects_1_0_1.ProcessDataT mProcessData = null;

        #endregion

        #region Constructor

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="pIoddDeviceDto">IoddDeviceDto</param>
        public ProcessDto_1_0_1(IoddDeviceDto_1_0_1 pIoddDeviceDto,
            IoddObjects_1_0_1.ProcessDataT pProcessData) :
            
            base()
        {
            // Null process data throws a plain Exception before any field is set.
            if (pProcessData == null)
            {
                throw new Exception("null value not allowed.");
            }
            mProcessData = pProcessData;
            mIoddDeviceDto = pIoddDeviceDto;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns an empty list when the requested direction has no item, or when the type is
        /// neither incoming nor outgoing.
        /// </summary>
        public List<DeviceProcessItemDto> getDeviceProcessItem(DeviceProcessItemDto.TransmissionType pTransmissionType, string pLocale)
        {
            List<DeviceProcessItemDto> deviceProcessItemDtoList = new List<DeviceProcessItemDto>();
            if (pTransmissionType == DeviceProcessItemDto.TransmissionType.incoming)
            {
                if (mProcessData.ProcessDataIn != null)
                {
                    deviceProcessItemDtoList.AddRange(getDeviceProcessItem(DeviceProcessItemDto.TransmissionType.incoming, mProcessData.ProcessDataIn, pLocale));
                }
            }
            else if (pTransmissionType == DeviceProcessItemDto.TransmissionType.outgoing)
            {
                if (mProcessData.ProcessDataOut != null)
                {
                    deviceProcessItemDtoList.AddRange(getDeviceProcessItem(DeviceProcessItemDto.TransmissionType.outgoing, mProcessData.ProcessDataOut, pLocale));
                }
            }
            return deviceProcessItemDtoList;
        }

        /// <summary>
        /// The base DTO carries the direction, the process data id and the bit length. When a Name
        /// exists, it also carries the Name's text id and its localized text.
        /// </summary>
        private List<DeviceProcessItemDto> getDeviceProcessItem(DeviceProcessItemDto.TransmissionType pTransmissionType, IoddObjects_1_0_1.ProcessDataItemT pProcessDataItem, string pLocale)
        {
            List<DeviceProcessItemDto> deviceProcessItemDtoList = new List<DeviceProcessItemDto>();
            //DeviceProcessItem base element
            DeviceProcessItemDto deviceProcessItemDto = new DeviceProcessItemDto();
            deviceProcessItemDto.ProcessTransmissionType = pTransmissionType;
            deviceProcessItemDto.DataId = mProcessData.id;
            deviceProcessItemDto.BitLength = pProcessDataItem.bitLength;
            if (pProcessDataItem.Name != null)
            {
                deviceProcessItemDto.Name = pProcessDataItem.Name.textId;
                deviceProcessItemDto.TranslatedName = mIoddDeviceDto.getLocalizedText(pLocale, deviceProcessItemDto.Name);
            }
            deviceProcessItemDto.BitLength = pProcessDataItem.bitLength;

            //fill subproperties of deviceProcessItemDto free property.
            processItem(deviceProcessItemDtoList, deviceProcessItemDto, pProcessDataItem.Item, pLocale);

            // When processItem added nothing to the list, the base DTO itself is returned as the
            // only item, so this overload never returns an empty list.
            if (deviceProcessItemDtoList.Count == 0)
            {
                deviceProcessItemDtoList.Add(deviceProcessItemDto);
            }
            return deviceProcessItemDtoList;
        }

        /// <summary>
        /// Returns the same object that was passed to the constructor.
        /// </summary>
        public IoddObjects_1_0_1.ProcessDataT getObject()
        {
            return mProcessData;
        }
        #endregion
    }
}
