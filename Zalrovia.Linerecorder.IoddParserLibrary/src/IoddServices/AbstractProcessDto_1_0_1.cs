/*
 * Turns the typed datatype objects of a 1.0.1 device description into flat DeviceProcessItemDto
 * entries. processItem reads the runtime type of the object and sets DataType, BitLength and Value
 * on the entry. For numeric and boolean types it also passes the allowed values to
 * getAbstractValues, which turns them into min/max ranges with localized names. Records expand
 * into child entries that are appended to the list and processed recursively. Datatype references
 * are resolved and processed into the same entry. Both methods depend on mIoddDeviceDto for text
 * lookups and datatype resolution.
 */
using System;
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    /// Subclasses supply mIoddDeviceDto and call processItem for each top-level entry they build.
    /// </summary>
    internal abstract class AbstractProcessDto_1_0_1
    {
        /// <summary>
        /// Used for localized texts and for resolving datatype ids, and dereferenced by both
        /// methods, so it must be assigned before either one runs.
        /// </summary>
        protected IoddDeviceDto_1_0_1 mIoddDeviceDto;

        public AbstractProcessDto_1_0_1()
        {
        }

        /// <summary>
        /// The type checks run in order and the first match wins. An object that matches no branch
        /// leaves pBean unchanged. This method appends only record children to listProcessItem,
        /// never pBean itself.
        /// </summary>
        protected void processItem(List<DeviceProcessItemDto> listProcessItem, DeviceProcessItemDto pBean, object pObject, string pLocale)
        {
            // Integer types take their bit length from the type object and their allowed values
            // from its Items.
            if (pObject is UIntegerT)
            {
                UIntegerT uIntegerType = (UIntegerT)pObject;
                pBean.DataType = "UIntegerT";
                pBean.BitLength = uIntegerType.bitLength;
                getAbstractValues(pBean, uIntegerType.Items, pLocale);
            }
            else if (pObject is IntegerT)
            {
                IntegerT uIntegerType = (IntegerT)pObject;
                pBean.DataType = "IntegerT";
                pBean.BitLength = uIntegerType.bitLength;
                getAbstractValues(pBean, uIntegerType.Items, pLocale);
            }
            else if (pObject is Float32T)
            {
                Float32T float32T = (Float32T)pObject;
                pBean.DataType = "Float32T";
                // Float32 has a fixed width, so no length is read from the object.
                pBean.BitLength = 32;
                getAbstractValues(pBean, float32T.Items, pLocale);
            }
            else if (pObject is BooleanT)
            {
                BooleanT booleanT = (BooleanT)pObject;
                pBean.DataType = "BooleanT";
                // A boolean counts as one bit, and its SingleValue entries go through the same
                // range conversion as numeric values.
                pBean.BitLength = 1;
                getAbstractValues(pBean, booleanT.SingleValue, pLocale);
            }
            else if (pObject is StringT)
            {
                StringT stringT = (StringT)pObject;
                pBean.DataType = "StringT";
                // Strings get no value ranges. Value is the object's ToString() text, and
                // fixedLength is stored in BitLength unchanged.
                pBean.Value = stringT.ToString();
                pBean.BitLength = stringT.fixedLength;
            }
            else if (pObject is OctetStringT)
            {
                OctetStringT octetStringT = (OctetStringT)pObject;
                pBean.DataType = "OctetStringT";
                pBean.Value = octetStringT.ToString();
                pBean.BitLength = octetStringT.fixedLength;
            }
            else if (pObject is TimeT)
            {
                TimeT timeT = (TimeT)pObject;
                pBean.DataType = "TimeT";
                // TimeT and TimeSpanT are both given a fixed 64-bit length, and their Value is the
                // object's ToString() text.
                pBean.BitLength = 64;
                pBean.Value = timeT.ToString();
            }
            else if (pObject is TimeSpanT)
            {
                TimeSpanT timeSpanT = (TimeSpanT)pObject;
                pBean.DataType = "TimeSpanT";
                pBean.BitLength = 64;
                pBean.Value = timeSpanT.ToString();
            }
            else if (pObject is RecordT)
            {
                RecordT recordT = (RecordT)pObject;
                pBean.DataType = "RecordT";
                pBean.BitLength = recordT.bitLength;
                // Each record item becomes a child entry named parent name + "." + item text id.
                // For example, parent "PD" and text id "TI_Temp" give "PD.TI_Temp". The child
                // keeps the parent's DataId and takes the item's subindex and bit offset.
                foreach (RecordItemT item in recordT.RecordItem)
                {
                    int? subindex = item.subindex;
                    int? bitOffset = item.bitOffset;
                    // Starts at 0; the recursive call below overwrites it when the item's type
                    // sets a length.
                    int bitlength = 0;
                    String pname = pBean.Name + "." + item.Name.textId;
                    String variableId = pBean.DataId;
                    double? minValue = null;
                    double? maxValue = null;
                    String unitCode = string.Empty;
                    String value = null;
                    String defaultValue = null;
                    // The item's display text is looked up by its text id in the requested locale,
                    // and the same text fills both text arguments of the constructor.
                    String localText = mIoddDeviceDto.getLocalizedText(pLocale, item.Name.textId);
                    DeviceProcessItemDto child = new DeviceProcessItemDto(null, subindex, bitOffset, bitlength, pname, localText, pname, localText, variableId,
                                    minValue, maxValue, unitCode, value, defaultValue);
                    // The constructor does not receive this value, so the child copies the
                    // parent's transmission type here.
                    child.ProcessTransmissionType = pBean.ProcessTransmissionType;
                    // Adding the child before recursing makes a nested record's own children
                    // follow it in the list. The list is therefore in depth-first order with each
                    // parent before its descendants.
                    listProcessItem.Add(child);
                    // The item's own type fills in the child's DataType, BitLength and ranges, and
                    // nested records repeat this expansion.
                    processItem(listProcessItem, child, item.Item, pLocale);
                }
            }
            else if (pObject is IoddStandardObjects_1_0_1.StringT)
            {
                IoddStandardObjects_1_0_1.StringT stringT = (IoddStandardObjects_1_0_1.StringT)pObject;
                pBean.DataType = "StringT";
                pBean.Value = stringT.ToString();
                pBean.BitLength = stringT.fixedLength;
            }
            else if (pObject is IoddStandardObjects_1_0_1.OctetStringT)
            {
                IoddStandardObjects_1_0_1.OctetStringT octetStringT = (IoddStandardObjects_1_0_1.OctetStringT)pObject;
                pBean.DataType = "OctetStringT";
                pBean.Value = octetStringT.ToString();
                pBean.BitLength = octetStringT.fixedLength;
            }
            else if (pObject is IoddStandardObjects_1_0_1.RecordT)
            {
                IoddStandardObjects_1_0_1.RecordT recordT = (IoddStandardObjects_1_0_1.RecordT)pObject;
                pBean.DataType = "RecordT";
                pBean.BitLength = recordT.bitLength;
                foreach (IoddStandardObjects_1_0_1.RecordItemT item in recordT.RecordItem)
                {
                    int? subindex = item.subindex;
                    int? bitOffset = item.bitOffset;
                    int bitlength = 0;
                    String pname = pBean.Name + "." + item.Name.textId;
                    String variableId = pBean.DataId;
                    double? minValue = null;
                    double? maxValue = null;
                    String unitCode = string.Empty;
                    String value = null;
                    String defaultValue = null;
                    String localText = mIoddDeviceDto.getLocalizedText(pLocale, item.Name.textId);
                    DeviceProcessItemDto child = new DeviceProcessItemDto(null, subindex, bitOffset, bitlength, pname, localText, pname, localText, variableId,
                                    minValue, maxValue, unitCode, value, defaultValue);
                    child.ProcessTransmissionType = pBean.ProcessTransmissionType;
                    listProcessItem.Add(child);
                    processItem(listProcessItem, child, item.Item, pLocale);
                }
            }
            else if (pObject is DatatypeRefT)
            {
                DatatypeRefT datatypeRefT = (DatatypeRefT)pObject;
                DatatypeDto_1_0_1 datatypeDto = mIoddDeviceDto.getDatatypePerId(datatypeRefT.datatypeId);
                processItem(listProcessItem, pBean, datatypeDto.getIoddObject(), pLocale);
            }
            else if (pObject is IoddStandardObjects_1_0_1.DatatypeRefT)
            {
                IoddStandardObjects_1_0_1.DatatypeRefT datatypeRefT = (IoddStandardObjects_1_0_1.DatatypeRefT)pObject;
                DatatypeDto_1_0_1 datatypeDto = mIoddDeviceDto.getDatatypePerId(datatypeRefT.datatypeId);
                processItem(listProcessItem, pBean, datatypeDto.getIoddObject(), pLocale);
            }
        }

        /// <summary>
        /// Appends one range to pBean.ValueRanges for each recognised entry, in array order, and
        /// skips entry types it does not recognise. A single value becomes a range with Min equal
        /// to Max; for example, value 3 gives Min 3 and Max 3.
        /// </summary>
        protected void getAbstractValues(DeviceProcessItemDto pBean, AbstractValueT[] pItems, String pLocale)
        {
            // A type with no value list adds no ranges.
            if (pItems == null)
                return;
            foreach (AbstractValueT abstractValueT in pItems)
            {
                if (abstractValueT is UIntegerValueT)
                {
                    UIntegerValueT integerValueT = (UIntegerValueT)abstractValueT;
                    DeviceProcessItemsValueRangeDto valueRange = new DeviceProcessItemsValueRangeDto();
                    valueRange.Max = integerValueT.value;
                    valueRange.Min = integerValueT.value;
                    // The name is optional; without it, TextId and Text stay unset on the range.
                    if (integerValueT.Name != null)
                    {
                        valueRange.TextId = integerValueT.Name.textId;
                        valueRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, integerValueT.Name.textId);
                    }
                    pBean.ValueRanges.Add(valueRange);
                }
                else if (abstractValueT is UIntegerValueRangeT)
                {
                    UIntegerValueRangeT integerValueT = (UIntegerValueRangeT)abstractValueT;
                    DeviceProcessItemsValueRangeDto valueRange = new DeviceProcessItemsValueRangeDto();
                    valueRange.Max = integerValueT.upperValue;
                    valueRange.Min = integerValueT.lowerValue;
                    if (integerValueT.Name != null)
                    {
                        valueRange.TextId = integerValueT.Name.textId;
                        valueRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, integerValueT.Name.textId);
                    }
                    pBean.ValueRanges.Add(valueRange);
                }
                else if (abstractValueT is IntegerValueT)
                {
                    IntegerValueT integerValueT = (IntegerValueT)abstractValueT;
                    DeviceProcessItemsValueRangeDto valueRange = new DeviceProcessItemsValueRangeDto();
                    valueRange.Max = integerValueT.value;
                    valueRange.Min = integerValueT.value;
                    if (integerValueT.Name != null)
                    {
                        valueRange.TextId = integerValueT.Name.textId;
                        valueRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, integerValueT.Name.textId);
                    }
                    pBean.ValueRanges.Add(valueRange);
                }
                else if (abstractValueT is IntegerValueRangeT)
                {
                    IntegerValueRangeT integerValueT = (IntegerValueRangeT)abstractValueT;
                    DeviceProcessItemsValueRangeDto valueRange = new DeviceProcessItemsValueRangeDto();
                    valueRange.Max = integerValueT.upperValue;
                    valueRange.Min = integerValueT.lowerValue;
                    if (integerValueT.Name != null)
                    {
                        valueRange.TextId = integerValueT.Name.textId;
                        valueRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, integerValueT.Name.textId);
                    }
                    pBean.ValueRanges.Add(valueRange);
                }
                else if (abstractValueT is Float32ValueT)
                {
                    Float32ValueT integerValueT = (Float32ValueT)abstractValueT;
                    DeviceProcessItemsValueRangeDto valueRange = new DeviceProcessItemsValueRangeDto();
                    // The float goes to text and back, and both steps use the invariant culture,
                    // so the result does not depend on the thread culture. Converting through text
                    // keeps the short decimal form: 0.1f becomes 0.1 rather than the
                    // 0.100000001490116 a direct widening would give.
                    valueRange.Max = Convert.ToDouble(integerValueT.value.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                    valueRange.Min = Convert.ToDouble(integerValueT.value.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                    if (integerValueT.Name != null)
                    {
                        valueRange.TextId = integerValueT.Name.textId;
                        valueRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, integerValueT.Name.textId);
                    }
                    pBean.ValueRanges.Add(valueRange);
                }
                else if (abstractValueT is Float32ValueRangeT)
                {
                    Float32ValueRangeT integerValueT = (Float32ValueRangeT)abstractValueT;
                    DeviceProcessItemsValueRangeDto valueRange = new DeviceProcessItemsValueRangeDto();
                    valueRange.Max = Convert.ToDouble(integerValueT.upperValue.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                    // Range bounds use the same text round trip as single float values.
                    valueRange.Min = Convert.ToDouble(integerValueT.lowerValue.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                    if (integerValueT.Name != null)
                    {
                        valueRange.TextId = integerValueT.Name.textId;
                        valueRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, integerValueT.Name.textId);
                    }
                    pBean.ValueRanges.Add(valueRange);
                }
                else if (abstractValueT is BooleanValueT)
                {
                    BooleanValueT booleanValueT = (BooleanValueT)abstractValueT;
                    DeviceProcessItemsValueRangeDto valueRange = new DeviceProcessItemsValueRangeDto();
                    // true becomes the single-point range 1..1 and false becomes 0..0.
                    if (booleanValueT.value)
                    {
                        valueRange.Max = 1;
                        valueRange.Min = 1;
                    }
                    else
                    {
                        valueRange.Max = 0;
                        valueRange.Min = 0;
                    }
                    if (booleanValueT.Name != null)
                    {
                        valueRange.TextId = booleanValueT.Name.textId;
                        valueRange.Text = mIoddDeviceDto.getLocalizedText(pLocale, booleanValueT.Name.textId);
                    }
                    pBean.ValueRanges.Add(valueRange);
                }
            }
        }
    }
}
