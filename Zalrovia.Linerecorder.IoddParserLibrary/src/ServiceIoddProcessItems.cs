/*
 * Turns raw process-data hex strings into named process values and back, for a device chosen by
 * vendor and device id. Item descriptions come from a parser obtained through IoddFilesManager,
 * keyed by product, device, vendor and a culture built from the locale. CreateProcessDataConveter
 * copies those items into the converter library's own DTO types and wraps them in an
 * IoddProcessDataConverter. ConvertProcessDataConverterResult then maps the converter's output
 * back to this library's DeviceProcessValueDto. The reverse path, GetHexForProcessValues, wraps
 * items as parameters of the process-data-out index and hands them to IoddConversationHelper. No
 * converter is kept between calls; each decode builds a new one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using zennetra.Suite.Libraries.IoddProcessDataConverter;

namespace Zalrovia.Linerecorder.IoddParserLibrary
{
	internal class ServiceIoddProcessItems : IServiceIoddProcessItems
	{
		private LibraryOptions options;

		public void UpdateOptions(LibraryOptions options)
		{
			this.options = options;
		}

		/// <summary>
		/// Builds a converter for one direction: it fetches the incoming or outgoing item list with
		/// null as product id, rebuilds each item in the converter's types and returns the wrapped
		/// result.
		/// </summary>
		private IoddProcessDataConverter CreateProcessDataConveter(string vendorId, string deviceId, string locale, List<DeviceParameterDto> parameters, DeviceProcessItemDto.TransmissionType transmissionType)
		{
			var deviceProcessItemDtos = new List<DeviceProcessItemDto>();
			// A transmission type other than incoming or outgoing matches neither case and leaves
			// the list empty, so the converter is built with no items.
			switch (transmissionType)
			{
				case DeviceProcessItemDto.TransmissionType.incoming:
					deviceProcessItemDtos.AddRange(GetProcessDataInByDevice(vendorId, deviceId, null, locale, parameters));
					break;
				case DeviceProcessItemDto.TransmissionType.outgoing:
					deviceProcessItemDtos.AddRange(GetProcessDataOutByDevice(vendorId, deviceId, null, locale, parameters));
					break;
			}

			// The converter library has its own DTO types, so each item is rebuilt field by field,
			// value ranges included, and the converter never receives this library's objects.
			var deviceProcessItemDtos1 = new List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemDto>();
			deviceProcessItemDtos.ForEach(src =>
			{
				var destitem = new zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemDto(src.DataType, src.Subindex, src.BitOffset, src.BitLength,
					src.Name, src.TranslatedName, src.Description, src.TranslatedDescription, src.DataId, src.Gradient, src.Offset, src.Unit, src.DisplayFormat, src.UnitCode);
				src.ValueRanges.ForEach(range =>
				{
					destitem.ValueRanges.Add(new zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemsValueRangeDto(range.Min, range.Max, range.TextId, range.Text));
				});
				deviceProcessItemDtos1.Add(destitem);
			});
			return new IoddProcessDataConverter(deviceProcessItemDtos1, vendorId, deviceId);
		}

		/// <summary>
		/// Maps the converter's per-item results onto DeviceProcessValueDto in the converter's
		/// order; only DataType, Description, Name, StringValue, SubIndex, Unit and Value are
		/// carried over.
		/// </summary>
		private List<DeviceProcessValueDto> ConvertProcessDataConverterResult(string hex, zennetra.Suite.Libraries.IoddProcessDataConverter.IoddProcessDataConverter ioddProcessDataConverter)
		{
			var deviceProcessValueDtos1 = ioddProcessDataConverter.ConvertHexValueToProcessValueList(hex, true);
			var deviceProcessValueDtos2 = new List<DeviceProcessValueDto>();
			deviceProcessValueDtos1.ForEach(src =>
			{
				deviceProcessValueDtos2.Add(new DeviceProcessValueDto
				{
					DataType = src.DataType,
					Description = src.Description,
					Name = src.Name,
					StringValue = src.StringValue,
					SubIndex = src.SubIndex,
					Unit = src.Unit,
					Value = src.Value
				});
			});
			return deviceProcessValueDtos2;
		}

		/// <summary>
		/// Decodes a process-data-in hex string by building a converter from the device's incoming
		/// items and mapping its results; the out variant below differs only in using the outgoing
		/// items.
		/// </summary>
		public List<DeviceProcessValueDto> GetProcessValuesFromProcessDataInHexValue(string hexValue, string vendorId,
			string deviceId, string productId, string locale, List<DeviceParameterDto> parameters)
		{
			return ConvertProcessDataConverterResult(hexValue,
				CreateProcessDataConveter(vendorId, deviceId, locale, parameters,
					DeviceProcessItemDto.TransmissionType.incoming));
		}

		public List<DeviceProcessValueDto> GetProcessValuesFromProcessDataOutHexValue(string hexValue, string vendorId,
			string deviceId, string productId, string locale, List<DeviceParameterDto> parameters)
		{
			return ConvertProcessDataConverterResult(hexValue,
				CreateProcessDataConveter(vendorId, deviceId, locale, parameters,
					DeviceProcessItemDto.TransmissionType.outgoing));
		}

		/// <summary>
		/// Gets the parser for product, device, vendor and the locale's culture from the shared
		/// IoddFilesManager instance, then asks it for the incoming process items, passing the
		/// given parameters along.
		/// </summary>
		public List<DeviceProcessItemDto> GetProcessDataInByDevice(string vendorId, string deviceId, string productId,
			string locale, List<DeviceParameterDto> parameters)
		{
			return
				IoddFilesManager.GetInstance()
					.GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale))
					.getProcessingItems(parameters, DeviceProcessItemDto.TransmissionType.incoming);
		}

		public List<DeviceProcessItemDto> GetProcessDataOutByDevice(string vendorId, string deviceId, string productId,
			string locale, List<DeviceParameterDto> parameters)
		{
			return
				IoddFilesManager.GetInstance()
					.GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale))
					.getProcessingItems(parameters, DeviceProcessItemDto.TransmissionType.outgoing);
		}

		/// <summary>
		/// Encodes values back to hex. Each item becomes a DeviceParameterDto under the
		/// process-data-out index, so the result is always built as output data, whichever list the
		/// items came from.
		/// </summary>
		public string GetHexForProcessValues(string vendorId, string deviceId, string locale, List<DeviceProcessItemDto> processItems)
		{
			var deviceParams = new List<DeviceParameterDto>();
			processItems.ForEach(item => deviceParams.Add(new DeviceParameterDto(item, IoddParser.PARAMETER_INDEX_PROCESS_DATA_OUT)));
			return IoddConversationHelper.GetHexValue(IoddParser.PARAMETER_INDEX_PROCESS_DATA_OUT, deviceParams,null, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale));
		}

		/// <summary>
		/// Hands out the same converter the decode methods build internally, so a caller can keep
		/// it and reuse it for several hex values.
		/// </summary>
		public zennetra.Suite.Libraries.IoddProcessDataConverter.IoddProcessDataConverter GetProcessDataConverter(string vendorId, string deviceId,
			string locale, List<DeviceParameterDto> parameters, DeviceProcessItemDto.TransmissionType transmissionType)
		{
			return CreateProcessDataConveter(vendorId, deviceId, locale, parameters, transmissionType);
		}

		/// <summary>
		/// Reads the bit length of the process-data-in record from a parser fetched by device and
		/// vendor, with null for product id and culture; the nullable result is passed through
		/// unchanged.
		/// </summary>
		public int? GetProcessDataInBitlength(string vendorId, string deviceId)
		{
			var parser = IoddParser.GetInstance(null, deviceId, vendorId, null);
			return parser.getRecordBitlengthForParameterIndex(IoddParser.PARAMETER_INDEX_PROCESS_DATA_IN);
		}

		public int? GetProcessDataOutBitlength(string vendorId, string deviceId)
		{
			var parser = IoddParser.GetInstance(null, deviceId, vendorId, null);
			return parser.getRecordBitlengthForParameterIndex(IoddParser.PARAMETER_INDEX_PROCESS_DATA_OUT);
		}
	}
}
