/*
 * Maps parsed IODD 1.1 data type objects onto DeviceProcessItemDto entries, setting each entry's
 * data type name, bit length and value and collecting its enumerated values and ranges.
 * processItem dispatches on the runtime type of the object. A record adds one child DTO per record
 * item to the shared list and recurses into that item's type, while a datatype reference is
 * resolved through mIoddDeviceDto and processed again with the same DTO. getAbstractValues turns
 * value and range entries into DeviceProcessItemsValueRangeDto objects attached to the DTO.
 * mIoddDeviceDto must be set by a subclass before either method reaches a lookup, because
 * localization and reference resolution both go through it.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1;
using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{

    internal abstract class AbstractProcessDto_1_1
    {
        /// <summary>
        /// Device model used for localized text lookups and datatype resolution; it is read but not
        /// assigned in this class, so a subclass has to set it before processing.
        /// </summary>
        protected IoddDeviceDto_1_1 mIoddDeviceDto;

        /// <summary>
        /// Fills pBean in place from pObject; pBean itself is not added to listProcessItem here,
        /// only the record children created below are. An object matching no branch leaves pBean
        /// unchanged. The IoddObjects_1_1 types are tested before the same-named
        /// IoddStandardObjects_1_1 types, and each namespace gets its own branches.
        /// </summary>
        protected void processItem(List<DeviceProcessItemDto> listProcessItem, DeviceProcessItemDto pBean, object pObject, string pLocale)
        {
            // Width given to booleans, which the object does not carry a bit length for.
            const int bitLength = 1;
            if (pObject is UIntegerT uIntegerT)
            {
                pBean.DataType = "UIntegerT";
                pBean.BitLength = uIntegerT.bitLength;
                getAbstractValues(pBean, uIntegerT.Items, pLocale);
            }
            else if (pObject is IntegerT integerT)
            {
                pBean.DataType = "IntegerT";
                pBean.BitLength = integerT.bitLength;
                getAbstractValues(pBean, integerT.Items, pLocale);
            }
            else if (pObject is Float32T float32T)
            {
                pBean.DataType = "Float32T";
                // Float32T carries no bit length here, so the fixed 32-bit width is set directly.
                pBean.BitLength = 32;
                getAbstractValues(pBean, float32T.Items, pLocale);
            }
            else if (pObject is BooleanT booleanT)
            {
                pBean.DataType = "BooleanT";
                pBean.BitLength = bitLength;
                getAbstractValues(pBean, booleanT.SingleValue, pLocale);
            }
            else if (pObject is StringT stringT)
            {
                pBean.DataType = "StringT";
                pBean.Value = stringT.ToString();
                // fixedLength is stored as given, without conversion to bits.
                pBean.BitLength = stringT.fixedLength;
            }
            else if (pObject is OctetStringT octetStringT)
            {
                pBean.DataType = "OctetStringT";
                pBean.Value = octetStringT.ToString();
                pBean.BitLength = octetStringT.fixedLength;
            }
            else if (pObject is TimeT timeT)
            {
                pBean.DataType = "TimeT";
                // TimeT and TimeSpanT both get a fixed 64-bit width.
                pBean.BitLength = 64;
                pBean.Value = timeT.ToString();
            }
            else if (pObject is TimeSpanT timeSpanT)
            {
                pBean.DataType = "TimeSpanT";
                pBean.BitLength = 64;
                pBean.Value = timeSpanT.ToString();
            }
            else if (pObject is RecordT recordT)
            {
                recordT = pObject as RecordT;
                pBean.DataType = "RecordT";
                pBean.BitLength = recordT.bitLength;
                // Each record item becomes its own DTO, added to the list before recursing, so
                // every child appears in the list ahead of its own nested descendants.
                foreach (RecordItemT recordItem in recordT.RecordItem)
                {
                    int? subindex = recordItem.subindex;
                    int? bitOffset = recordItem.bitOffset;
                    // Every child gets index 0; its position within the record is carried by
                    // subindex and bitOffset instead.
                    int index = 0;
                    // Names are chained with dots, so a parent named "Rec" and an item text id
                    // "TI_A" give "Rec.TI_A", and nested records add further segments. A missing
                    // Description still yields the parent name followed by a trailing dot.
                    string name = pBean.Name + "." + recordItem.Name.textId;
                    string description = pBean.Name + "." + recordItem.Description?.textId;
                    // Children inherit the parent's DataId, so all entries produced from one
                    // record share it.
                    string dataId = pBean.DataId;
                    double? minValue = null;
                    double? maxValue = null;
                    string value = string.Empty;
                    string unitCode = null;
                    string accessRights = null;
                    string localizedName = mIoddDeviceDto.getLocalizedText(pLocale, recordItem.Name.textId);
                    string localizedDescription = mIoddDeviceDto.getLocalizedText(pLocale, recordItem.Description?.textId);

                    // Min, max, unit and access rights start empty; the recursive call below fills
                    // in the child's data type, bit length and value ranges.
                    DeviceProcessItemDto beanRecord = new DeviceProcessItemDto(null, subindex, bitOffset, index,
                                        name, localizedName, description, localizedDescription, dataId, minValue, maxValue, value, unitCode, accessRights);

                    // Copied so each child keeps the same transmission type as the record it
                    // belongs to.
                    beanRecord.ProcessTransmissionType = pBean.ProcessTransmissionType;
                    // store record item to list
                    listProcessItem.Add(beanRecord);
                    // Recursion handles an item that is itself a record or a datatype reference,
                    // adding grandchildren to the same list.
                    processItem(listProcessItem, beanRecord, recordItem.Item, pLocale);
                }
            }
            else if (pObject is IoddStandardObjects_1_1.StringT standardStringT)
            {
                pBean.DataType = "StringT";
                pBean.Value = standardStringT.ToString();
                pBean.BitLength = standardStringT.fixedLength;
            }
            else if (pObject is IoddStandardObjects_1_1.RecordT standardRecordT)
            {
                pBean.DataType = "RecordT";
                pBean.BitLength = standardRecordT.bitLength;
                foreach (IoddStandardObjects_1_1.RecordItemT recordItem in standardRecordT.RecordItem)
                {
                    int? subindex = recordItem.subindex;
                    int? bitOffset = recordItem.bitOffset;
                    int index = 0;
                    string name = pBean.Name + "." + recordItem.Name.textId;
                    string description = pBean.Name + "." + recordItem.Description?.textId;
                    string dataId = pBean.DataId;
                    double? minValue = null;
                    double? maxValue = null;
                    string value = string.Empty;
                    string unitCode = null;
                    string accessRights = null;

                    string localizedName = mIoddDeviceDto.getLocalizedText(pLocale, recordItem.Name.textId);
                    string localizedDescription = mIoddDeviceDto.getLocalizedText(pLocale, recordItem.Description?.textId);

                    // Unlike the branch above, this variant also sets TranslatedName and
                    // TranslatedDescription, using the same lookups as localizedName and
                    // localizedDescription.
                    DeviceProcessItemDto beanRecord = new DeviceProcessItemDto(null, subindex, bitOffset, index,
                                        name, localizedName, description, localizedDescription, dataId, minValue, maxValue, value, unitCode, accessRights)
                    {
                        ProcessTransmissionType = pBean.ProcessTransmissionType,
                        TranslatedName = mIoddDeviceDto.getLocalizedText(pLocale, recordItem.Name.textId),
                        TranslatedDescription = mIoddDeviceDto.getLocalizedText(pLocale, recordItem.Description?.textId)
                    };

                    // store record item to list
                    listProcessItem.Add(beanRecord);

                    processItem(listProcessItem, beanRecord, recordItem.Item, pLocale);
                }
            }
            else if (pObject is DatatypeRefT datatypeRefT)
            {
                // The referenced datatype is processed into the same pBean, so a reference creates
                // no list entry of its own; it only supplies the type details.
                DatatypeDto_1_1 datatypeDto = mIoddDeviceDto.getDatatypePerId(datatypeRefT.datatypeId);
                processItem(listProcessItem, pBean, datatypeDto.getIoddObject(), pLocale);
            }
            else if (pObject is IoddStandardObjects_1_1.DatatypeRefT refT)
            {
                DatatypeDto_1_1 datatypeDto = mIoddDeviceDto.getDatatypePerId(refT.datatypeId);
                processItem(listProcessItem, pBean, datatypeDto.getIoddObject(), pLocale);
            }
        }

        /// <summary>
        /// Appends one range per recognised entry to pBean.ValueRanges without clearing existing
        /// ones; single values become ranges with Min equal to Max. A null array does nothing, and
        /// entries of other types are skipped.
        /// </summary>
        protected void getAbstractValues(DeviceProcessItemDto pBean, AbstractValueT[] pItems, string pLocale)
        {
            if (pItems == null)
                return;

            foreach (var absObject in pItems)
            {
                // A single value such as 5 is stored as the range 5..5.
                if (absObject is UIntegerValueT uintValue)
                {
                    DeviceProcessItemsValueRangeDto beanRange = new DeviceProcessItemsValueRangeDto();
                    beanRange.Max = uintValue.value;
                    beanRange.Min = uintValue.value;

                    // Unnamed entries leave TextId and Text unset on the range.
                    if (uintValue.Name != null)
                    {
                        beanRange.TextId = uintValue.Name.textId;
                        beanRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, uintValue.Name.textId);
                    }
                    pBean.ValueRanges.Add(beanRange);
                }
                else if (absObject is UIntegerValueRangeT uintValueRange)
                {
                    DeviceProcessItemsValueRangeDto beanRange = new DeviceProcessItemsValueRangeDto();
                    beanRange.Max = uintValueRange.upperValue;
                    beanRange.Min = uintValueRange.lowerValue;
                    if (uintValueRange.Name != null)
                    {
                        beanRange.TextId = uintValueRange.Name.textId;
                        beanRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, uintValueRange.Name.textId);
                    }
                    pBean.ValueRanges.Add(beanRange);
                }
                else if (absObject is IntegerValueT integerValue)
                {
                    DeviceProcessItemsValueRangeDto beanRange = new DeviceProcessItemsValueRangeDto();
                    beanRange.Max = integerValue.value;
                    beanRange.Min = integerValue.value;
                    if (integerValue.Name != null)
                    {
                        beanRange.TextId = integerValue.Name.textId;
                        beanRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, integerValue.Name.textId);
                    }
                    pBean.ValueRanges.Add(beanRange);
                }
                else if (absObject is IntegerValueRangeT integerValueRange)
                {
                    DeviceProcessItemsValueRangeDto beanRange = new DeviceProcessItemsValueRangeDto();
                    beanRange.Max = integerValueRange.upperValue;
                    beanRange.Min = integerValueRange.lowerValue;
                    if (integerValueRange.Name != null)
                    {
                        beanRange.TextId = integerValueRange.Name.textId;
                        beanRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, integerValueRange.Name.textId);
                    }
                    pBean.ValueRanges.Add(beanRange);
                }
                else if (absObject is Float32ValueT float32Value)
                {
                    DeviceProcessItemsValueRangeDto beanRange = new DeviceProcessItemsValueRangeDto();
                    // Formatting with invariant culture and parsing back gives the shortest
                    // decimal text, so a single-precision 0.1 becomes 0.1 rather than the widened
                    // 0.10000000149011612.
                    beanRange.Max = System.Convert.ToDouble(float32Value.value.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                    beanRange.Min = System.Convert.ToDouble(float32Value.value.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                    if (float32Value.Name != null)
                    {
                        beanRange.TextId = float32Value.Name.textId;
                        beanRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, float32Value.Name.textId);
                    }
                    pBean.ValueRanges.Add(beanRange);
                }
                else if (absObject is Float32ValueRangeT float32ValueRagneT)
                {
                    DeviceProcessItemsValueRangeDto beanRange = new DeviceProcessItemsValueRangeDto();
                    beanRange.Max = System.Convert.ToDouble(float32ValueRagneT.upperValue.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                    beanRange.Min = System.Convert.ToDouble(float32ValueRagneT.lowerValue.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                    if (float32ValueRagneT.Name != null)
                    {
                        beanRange.TextId = float32ValueRagneT.Name.textId;
                        beanRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, float32ValueRagneT.Name.textId);
                    }
                    pBean.ValueRanges.Add(beanRange);
                }
                else if (absObject is BooleanValueT booleanValue)
                {
                    DeviceProcessItemsValueRangeDto beanRange = new DeviceProcessItemsValueRangeDto();
                    // Booleans are stored as the numeric range 1..1 for true and 0..0 for false.
                    if (booleanValue.value == true)
                    {
                        beanRange.Max = 1;
                        beanRange.Min = 1;
                    }
                    else
                    {
                        beanRange.Max = 0;
                        beanRange.Min = 0;
                    }
                    if (booleanValue.Name != null)
                    {
                        beanRange.TextId = booleanValue.Name.textId;
                        beanRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, booleanValue.Name.textId);
                    }
                    pBean.ValueRanges.Add(beanRange);
                }
            }
        }
    }
}
