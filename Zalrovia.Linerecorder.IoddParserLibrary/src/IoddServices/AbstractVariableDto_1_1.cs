/*
 * Turns type objects parsed from a device description, in either of two parallel object models
 * (IoddObjects_1_1 and IoddStandardObjects_1_1), into flat DeviceParameterDto entries and builds
 * edit views from them. processItem recurses through a parameter's type: it resolves datatype
 * references, appends record items, array elements and single-value references to a caller's list,
 * collects enumeration values into listSingleValue through getAbstractValues, and sums
 * variableBitLength. getEditEntry looks up a stored entry, fills a combo box, scales numbers by
 * the conversation rule's gradient and offset, and resolves button names. valueFoundInEnum, value
 * and editField are written by several helpers during one getEditEntry call, so the order of its
 * steps matters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1;
using AbstractValueT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.AbstractValueT;
using ArrayT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.ArrayT;
using BooleanT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.BooleanT;
using BooleanValueT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.BooleanValueT;
using DatatypeRefT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.DatatypeRefT;
using Float32T = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.Float32T;
using Float32ValueRangeT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.Float32ValueRangeT;
using IntegerT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.IntegerT;
using IntegerValueRangeT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.IntegerValueRangeT;
using IntegerValueT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.IntegerValueT;
using OctetStringT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.OctetStringT;
using ProcessDataOutUnionT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.ProcessDataOutUnionT;
using RecordItemT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.RecordItemT;
using RecordT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.RecordT;
using StdDataItemRefTSingleValue = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdDataItemRefTSingleValue;
using StdSingleValueRefT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdSingleValueRefT;
using StringT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StringT;
using TimeSpanT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.TimeSpanT;
using TimeT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.TimeT;
using UIntegerT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.UIntegerT;
using UIntegerValueRangeT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.UIntegerValueRangeT;
using UIntegerValueT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.UIntegerValueT;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    /// Holds the per-variable state that processItem builds and getEditEntry reads.
    /// deviceParameterList must already hold the variable's entries before getEditEntry runs. Its
    /// lookup throws when no entry matches, and it reads the first list element, so an empty list
    /// fails with an index exception.
    /// </summary>
    internal abstract class AbstractVariableDto_1_1 : AbstractVariableDto
    {
        /// <summary>
        /// Device-level object used for datatype references, localized texts, unit texts, button
        /// values and event lookups. Nothing in this class assigns it, so it must be set before
        /// processItem meets a datatype reference and before getEditEntry is called.
        /// </summary>
        protected IoddDeviceDto_1_1 mIoddDeviceDto;

        /// <summary>
        /// True when the current parameter value matched an enumeration entry. initComboBox assigns
        /// it only in the branches that call processComboBoxElements, and
        /// HandleDetailedDeviceStateParameter forces it to true. For string and other types without
        /// such a branch, the value from an earlier call on this instance stays in place.
        /// getEditEntry uses it to choose between scaling the number and showing the enum text.
        /// </summary>
        protected bool valueFoundInEnum = false;
        /// <summary>
        /// Display text of the current parameter value. getEditEntry resets it to "INVALID" on each
        /// call, and processComboBoxElements may then set it to the localized text of the matched
        /// combo entry. It keeps "INVALID" only if no later step assigns it.
        /// </summary>
        protected string value;

        /// <summary>
        /// Entries of this variable, each pairing a DeviceParameterDto with its type object.
        /// GetExtendedDto searches this list by DataId, index and subindex.
        /// </summary>
        protected List<DeviceParameterExtendedDto> deviceParameterList = new List<DeviceParameterExtendedDto>();

        /// <summary>
        /// Text placed in the edit field. processComboBoxElements sets it to the matched key and
        /// HandleDetailedDeviceStateParameter sets it to a translated event name. The enum path of
        /// getEditEntry then overwrites it with the raw value.
        /// </summary>
        protected string editField = "";
        /// <summary>
        /// Running total of bits. It stays null until the first entry with a non-array data type is
        /// processed, which starts it at 0. Leaf entries add their CalcBitLength result, while a
        /// record replaces the total with its own bitLength.
        /// </summary>
        protected int? variableBitLength = null;

        /**
         * Temporary variable to determine whether the current entry of a list of subvariables was considered for the variable bit length or not.
         */
        private List<int> processedSubindecesForVariableBitLength = new List<int>();

        public AbstractVariableDto_1_1() : base()
        {
        }

        /// <summary>
        /// Dispatches on the runtime type of the bean's type object, filling DataType and BitLength
        /// on its DeviceParameterDto. Records and arrays create child beans and add them to
        /// subParameterList before recursing into them, so the list ends up in depth-first order
        /// with each parent ahead of its children. pFixedLengthRestricted overrides an array's
        /// count and a non-array string's length, and array elements receive their array's count
        /// through it. After the type branch, every call computes array bit offsets and updates
        /// variableBitLength.
        /// </summary>
        protected void processItem(List<DeviceParameterExtendedDto> subParameterList, DeviceParameterExtendedDto pBean, int? pFixedLengthRestricted = null)
        {
            // The IoddObjects_1_1 types, imported through the aliases, are tested before their
            // IoddStandardObjects_1_1 counterparts. The first matching branch is the one that
            // runs.
            if (pBean.getIoddFileObject() is UIntegerT)
            {
                UIntegerT uintegerT = (UIntegerT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "UIntegerT";
                pBean.getDeviceParameter().BitLength = uintegerT.bitLength;

                // Enumeration values and ranges of the type become SingleValueDto entries tied to
                // this parameter's subindex.
                getAbstractValues(pBean.getDeviceParameter(), uintegerT.Items);
            }
            else if (pBean.getIoddFileObject() is IntegerT)
            {
                IntegerT integerT = (IntegerT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "IntegerT";
                pBean.getDeviceParameter().BitLength = integerT.bitLength;
                getAbstractValues(pBean.getDeviceParameter(), integerT.Items);
            }
            else if (pBean.getIoddFileObject() is Float32T)
            {
                Float32T float32aT = (Float32T)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "Float32T";
                // Float types carry no bitLength attribute here, so 32 is set directly. The
                // standard-model Float32T branch does the same.
                pBean.getDeviceParameter().BitLength = 32;
                getAbstractValues(pBean.getDeviceParameter(), float32aT.Items);
            }
            else if (pBean.getIoddFileObject() is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.Float32T)
            {
                Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.Float32T float32aTStd = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.Float32T)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "Float32T";
                pBean.getDeviceParameter().BitLength = 32;
                getAbstractValues(pBean.getDeviceParameter(), float32aTStd.Items);
            }
            else if (pBean.getIoddFileObject() is BooleanT)
            {
                BooleanT booleanT = (BooleanT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "BooleanT";
                // BitLength is set to 0 rather than taken from the type object, and the later
                // bit-length step works from the parameter as it stands after this.
                pBean.getDeviceParameter().BitLength = 0;
                // Value is overwritten only when the type lists single values and the parameter
                // already has a DefaultValue, and only the first listed single value is used. Its
                // text, lower-cased with the invariant culture, maps as follows: "true" gives "1",
                // "false" gives "0", and anything else is kept lower-cased. For example, a first
                // value printing as "True" sets Value to "1".
                if (booleanT.SingleValue != null && pBean.getDeviceParameter().DefaultValue != null)
                {
                    if (booleanT.SingleValue[0].value.ToString().ToLower(CultureInfo.InvariantCulture).Equals("true"))
                    {
                        pBean.getDeviceParameter().Value = "1";
                    }
                    else if (booleanT.SingleValue[0].value.ToString().ToLower(CultureInfo.InvariantCulture).Equals("false"))
                    {
                        pBean.getDeviceParameter().Value = "0";
                    }
                    else
                    {
                        pBean.getDeviceParameter().Value = booleanT.SingleValue[0].value.ToString().ToLower(CultureInfo.InvariantCulture);
                    }
                }

                // The boolean single values are also collected as SingleValueDto entries, so a
                // boolean exposes its named states like an integer enumeration.
                getAbstractValues(pBean.getDeviceParameter(), booleanT.SingleValue);
            }
            else if (pBean.getIoddFileObject() is StringT)
            {
                StringT stringT = (StringT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "StringT";
                // The restriction sets the length only for strings outside an array. Array
                // elements receive the array count as pFixedLengthRestricted, and without this
                // check that count would become the string length. For example, an ArrayT with
                // count 4 of StringT with fixedLength 8 gives each element BitLength 8, not 4.
                if (pFixedLengthRestricted != null && (pBean.getDeviceParameter().PartOfArray == false))
                {
                    pBean.getDeviceParameter().BitLength = pFixedLengthRestricted;
                }
                else
                {
                    pBean.getDeviceParameter().BitLength = stringT.fixedLength;
                }
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.StringT)
            {
                Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StringT stringT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StringT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "StringT";
                // Same rule as the IoddObjects_1_1 string above: a restriction passed to a string
                // outside an array wins, and otherwise fixedLength from the type is used.
                if (pFixedLengthRestricted != null && (pBean.getDeviceParameter().PartOfArray == false))
                {
                    pBean.getDeviceParameter().BitLength = pFixedLengthRestricted;
                }
                else
                {
                    pBean.getDeviceParameter().BitLength = stringT.fixedLength;
                }
            }
            else if (pBean.getIoddFileObject() is OctetStringT)
            {
                OctetStringT octetstring = (OctetStringT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "OctetStringT";
                // Octet strings follow the same length rule as strings, so an element inside an
                // array keeps its own fixedLength.
                if (pFixedLengthRestricted != null && (pBean.getDeviceParameter().PartOfArray == false))
                {
                    pBean.getDeviceParameter().BitLength = pFixedLengthRestricted;
                }
                else
                {
                    pBean.getDeviceParameter().BitLength = octetstring.fixedLength;
                }
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.OctetStringT)
            {
                Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.OctetStringT octetstring = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.OctetStringT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "OctetStringT";
                // Standard-model octet strings follow the same length rule, with array elements
                // keeping the type's fixedLength.
                if (pFixedLengthRestricted != null && (pBean.getDeviceParameter().PartOfArray == false))
                {
                    pBean.getDeviceParameter().BitLength = pFixedLengthRestricted;
                }
                else
                {
                    pBean.getDeviceParameter().BitLength = octetstring.fixedLength;
                }
            }
            else if (pBean.getIoddFileObject() is TimeT)
            {
                TimeT timeT = (TimeT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "TimeT";
                // Time values are given a fixed 64 bits, and no length is read from the type
                // object.
                pBean.getDeviceParameter().BitLength = 64;
            }
            else if (pBean.getIoddFileObject() is TimeSpanT)
            {
                TimeSpanT timeSpanT = (TimeSpanT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "TimeSpanT";
                // Time spans are likewise fixed at 64 bits.
                pBean.getDeviceParameter().BitLength = 64;
            }
            else if (pBean.getIoddFileObject() is RecordT)
            {
                // The record keeps its own bitLength and is marked as not part of an array, even
                // when it arrived as an array element. Each record item gets its own bean, built
                // from a new DeviceParameterDto made from the record's one, and is then processed
                // recursively.
                RecordT recordT = (RecordT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "RecordT";
                pBean.getDeviceParameter().BitLength = recordT.bitLength;
                pBean.getDeviceParameter().PartOfArray = false;
                foreach (RecordItemT recordItemT in recordT.RecordItem)
                {
                    // The item starts from the record's parameter data, so DataId, index, access
                    // rights and the name prefix carry over unless they are replaced below.
                    DeviceParameterDto deviceParameterDtoRecordItem = new DeviceParameterDto(pBean.getDeviceParameter());
                    deviceParameterDtoRecordItem.PartOfArray = false;
                    deviceParameterDtoRecordItem.BitOffset = recordItemT.bitOffset;
                    deviceParameterDtoRecordItem.ParamSubIndex = recordItemT.subindex;
                    // BitLength is cleared so that the item's own type branch in the recursive
                    // call decides it, not the record's total.
                    deviceParameterDtoRecordItem.BitLength = null;
                    if (recordItemT.Name != null)
                    {
                        // Item names are chained with a dot. For example, a record Parameter "P"
                        // and an item textId "T_1" give "P.T_1". GetLocalizedDescription later
                        // relies on this dot when it localizes the last element.
                        deviceParameterDtoRecordItem.Parameter = deviceParameterDtoRecordItem.Parameter + "." + recordItemT.Name.textId;
                    }
                    DeviceParameterExtendedDto recordItemISParameter = new DeviceParameterExtendedDto(deviceParameterDtoRecordItem, recordItemT.Item);
                    if (recordItemT.Description != null)
                    {
                        recordItemISParameter.setDescriptionId(recordItemT.Description.textId);
                    }

                    // Access rights change only when the item declares a restriction; otherwise
                    // the item keeps the record's rights.
                    if (recordItemT.accessRightRestrictionSpecified)
                    {
                        deviceParameterDtoRecordItem.AccessRights = recordItemT.accessRightRestriction.ToString();
                    }

                    // The item is added before the recursion, so it comes ahead of any entries its
                    // own type creates.
                    subParameterList.Add(recordItemISParameter);

                    // The record's restriction is passed on unchanged, so a record inside an array
                    // passes the array count to its items.
                    processItem(subParameterList, recordItemISParameter, pFixedLengthRestricted);
                }
            }
            else if (pBean.getIoddFileObject() is DatatypeRefT)
            {
                // The bean's type object is replaced by the referenced datatype and the same bean
                // is processed again. Afterwards the bean holds the resolved type, so later calls
                // such as initComboBox and getButtonName see it and not the reference. The
                // trailing offset and bit-length steps run in both the inner and the outer call
                // for this bean.
                DatatypeRefT datatypeRefT = (DatatypeRefT)pBean.getIoddFileObject();
                DatatypeDto_1_1 datatype = mIoddDeviceDto.getDatatypePerId(datatypeRefT.datatypeId);
                pBean.setIoddFileObject(datatype.getIoddObject());

                // neuer Anlauf
                processItem(subParameterList, pBean, pFixedLengthRestricted);
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.UIntegerT)
            {
                IoddStandardObjects_1_1.UIntegerT uintegerT = (IoddStandardObjects_1_1.UIntegerT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "UIntegerT";
                // Same handling as the IoddObjects_1_1 unsigned integer: bitLength is copied and
                // the enumeration items are collected.
                pBean.getDeviceParameter().BitLength = uintegerT.bitLength;

                getAbstractValues(pBean.getDeviceParameter(), uintegerT.Items);
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.IntegerT)
            {
                IoddStandardObjects_1_1.IntegerT integerT = (IoddStandardObjects_1_1.IntegerT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "IntegerT";
                pBean.getDeviceParameter().BitLength = integerT.bitLength;
                getAbstractValues(pBean.getDeviceParameter(), integerT.Items);
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.BooleanT)
            {
                // Boolean handling matches the IoddObjects_1_1 branch, including the
                // first-single-value mapping to "1" or "0". Here BitLength is set after that
                // mapping.
                IoddStandardObjects_1_1.BooleanT booleanT = (IoddStandardObjects_1_1.BooleanT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "BooleanT";
                if (booleanT.SingleValue != null && pBean.getDeviceParameter().DefaultValue != null)
                {
                    if (booleanT.SingleValue[0].value.ToString().ToLower(CultureInfo.InvariantCulture).Equals("true"))
                    {
                        pBean.getDeviceParameter().Value = "1";
                    }
                    else if (booleanT.SingleValue[0].value.ToString().ToLower(CultureInfo.InvariantCulture).Equals("false"))
                    {
                        pBean.getDeviceParameter().Value = "0";
                    }
                    else
                    {
                        pBean.getDeviceParameter().Value = booleanT.SingleValue[0].value.ToString().ToLower(CultureInfo.InvariantCulture);
                    }
                }

                pBean.getDeviceParameter().BitLength = 0;
                getAbstractValues(pBean.getDeviceParameter(), booleanT.SingleValue);
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.RecordT)
            {
                // The standard-model record is expanded exactly as in the IoddObjects_1_1 branch:
                // items get bit offset, subindex, a dotted name, a cleared BitLength and optional
                // access rights.
                IoddStandardObjects_1_1.RecordT recordT = (IoddStandardObjects_1_1.RecordT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "RecordT";
                pBean.getDeviceParameter().BitLength = recordT.bitLength;
                pBean.getDeviceParameter().PartOfArray = false;
                foreach (IoddStandardObjects_1_1.RecordItemT recordItemT in recordT.RecordItem)
                {
                    DeviceParameterDto deviceParameterDtoRecordItem = new DeviceParameterDto(pBean.getDeviceParameter());
                    deviceParameterDtoRecordItem.PartOfArray = false;
                    deviceParameterDtoRecordItem.BitOffset = recordItemT.bitOffset;
                    deviceParameterDtoRecordItem.ParamSubIndex = recordItemT.subindex;
                    deviceParameterDtoRecordItem.BitLength = null;
                    if (recordItemT.Name != null)
                    {
                        deviceParameterDtoRecordItem.Parameter = deviceParameterDtoRecordItem.Parameter + "." + recordItemT.Name.textId;
                    }
                    DeviceParameterExtendedDto recordItemISParameter = new DeviceParameterExtendedDto(deviceParameterDtoRecordItem, recordItemT.Item);
                    if (recordItemT.Description != null)
                    {
                        recordItemISParameter.setDescriptionId(recordItemT.Description.textId);
                    }

                    if (recordItemT.accessRightRestrictionSpecified)
                    {
                        deviceParameterDtoRecordItem.AccessRights = recordItemT.accessRightRestriction.ToString();
                    }
                    subParameterList.Add(recordItemISParameter);

                    processItem(subParameterList, recordItemISParameter, pFixedLengthRestricted);
                }
            }
            else if (pBean.getIoddFileObject() is ArrayT)
            {
                // An array sets only its DataType. Its BitLength is not set, and the bit-length
                // step below skips "ArrayT", so only its elements add bits. If arrayCount is 0 or
                // negative the loop creates no elements.
                ArrayT arrayT = (ArrayT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "ArrayT";
                object arrayItem = arrayT.Item;
                int arrayCount = 0;
                if (pFixedLengthRestricted != null)
                {
                    arrayCount = pFixedLengthRestricted.Value;
                }
                else
                {
                    arrayCount = arrayT.count;
                }

                // Elements are numbered from 1. For example, count 3 yields subindices 1, 2 and 3,
                // each marked PartOfArray and sharing the same item type object.
                for (int i = 1; i <= arrayCount; i++)
                {
                    DeviceParameterExtendedDto bean = new DeviceParameterExtendedDto(new DeviceParameterDto(pBean.getDeviceParameter())
                    {
                        PartOfArray = true,
                        ParamSubIndex = i
                    }, arrayItem);
                    subParameterList.Add(bean);
                    // The array count, not the outer restriction, is passed on. This lets
                    // CalcBitOffsetForArrayT see the count for each element. A nested ArrayT
                    // element uses it as its own count, while string elements ignore it because
                    // they are PartOfArray.
                    processItem(subParameterList, bean, arrayCount);
                }
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.ArrayT)
            {
                IoddStandardObjects_1_1.ArrayT arrayT = (IoddStandardObjects_1_1.ArrayT)pBean.getIoddFileObject();
                // The standard-model array follows the same element numbering and count rules as
                // the IoddObjects_1_1 array.
                pBean.getDeviceParameter().DataType = "ArrayT";
                object arrayItem = arrayT.Item;
                int arrayCount = 0;
                if (pFixedLengthRestricted != null)
                {
                    arrayCount = pFixedLengthRestricted.Value;
                }
                else
                {
                    arrayCount = arrayT.count;
                }

                for (int i = 1; i <= arrayCount; i++)
                {
                    DeviceParameterExtendedDto bean = new DeviceParameterExtendedDto(new DeviceParameterDto(pBean.getDeviceParameter())
                    {
                        PartOfArray = true,
                        ParamSubIndex = i
                    }, arrayItem);
                    subParameterList.Add(bean);
                    processItem(subParameterList, bean, arrayCount);
                }
            }
            else if (pBean.getIoddFileObject() is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StdSingleValueRefT)
            {
                // A single-value reference is not recursed into. One child is added, typed
                // "StringT", with the reference's value as DefaultValue and the same type object.
                // This bean's own DataType is left as it was, so the trailing steps use whatever
                // DataType it already carried.
                Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StdSingleValueRefT stdSingleValueRefT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StdSingleValueRefT)pBean.getIoddFileObject();
                DeviceParameterExtendedDto bean = new DeviceParameterExtendedDto(new DeviceParameterDto(pBean.getDeviceParameter())
                {
                    PartOfArray = true,
                    DataType = "StringT",
                    DefaultValue = stdSingleValueRefT.value
                }, pBean.getIoddFileObject());
                subParameterList.Add(bean);
            }
            else if (pBean.getIoddFileObject() is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdSingleValueRefT)
            {
                // Same child creation for the IoddObjects_1_1 single-value reference: a "StringT"
                // child whose DefaultValue is the reference's value.
                Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdSingleValueRefT stdSingleValueRefT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdSingleValueRefT)pBean.getIoddFileObject();
                DeviceParameterExtendedDto bean = new DeviceParameterExtendedDto(new DeviceParameterDto(pBean.getDeviceParameter())
                {
                    PartOfArray = true,
                    DataType = "StringT",
                    DefaultValue = stdSingleValueRefT.value
                }, pBean.getIoddFileObject());
                subParameterList.Add(bean);
            }
            else if (pBean.getIoddFileObject() is StdDataItemRefTSingleValue)
            {
                // The type test uses the IoddObjects_1_1 type that the using alias names. Like the
                // single-value references, it adds one "StringT" child that carries the item's
                // value as DefaultValue.
                Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdDataItemRefTSingleValue stdDataItemRefTSingleValue = (Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdDataItemRefTSingleValue)pBean.getIoddFileObject();
                DeviceParameterExtendedDto bean = new DeviceParameterExtendedDto(new DeviceParameterDto(pBean.getDeviceParameter())
                {
                    PartOfArray = true,
                    DataType = "StringT",
                    DefaultValue = stdDataItemRefTSingleValue.value
                }, pBean.getIoddFileObject());
                subParameterList.Add(bean);
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.DatatypeRefT)
            {
                // The standard-model datatype reference is resolved the same way: the type object
                // is swapped and the bean is processed again.
                IoddStandardObjects_1_1.DatatypeRefT datatypeRefT = (IoddStandardObjects_1_1.DatatypeRefT)pBean.getIoddFileObject();
                DatatypeDto_1_1 datatype = mIoddDeviceDto.getDatatypePerId(datatypeRefT.datatypeId);
                pBean.setIoddFileObject(datatype.getIoddObject());

                // neuer Anlauf
                processItem(subParameterList, pBean, pFixedLengthRestricted);
            }
            else if (pBean.getIoddFileObject() is ProcessDataOutUnionT)
            {
                // aktuell, 02.08.19 wird nichts gemacht
                ProcessDataOutUnionT processDataOutUnionT = (ProcessDataOutUnionT)pBean.getIoddFileObject();
            }
            else if (pBean.getIoddFileObject() is IoddStandardObjects_1_1.ProcessDataOutUnionT)
            {
                // aktuell, 02.08.19 wird nichts gemacht
                IoddStandardObjects_1_1.ProcessDataOutUnionT processDataOutUnionT = (IoddStandardObjects_1_1.ProcessDataOutUnionT)pBean.getIoddFileObject();
            }
            // Array elements get their bit offset from the count, their subindex, their bit length
            // and their data type. This runs after the type branch so that BitLength is already
            // filled.
            if (pBean.getDeviceParameter().PartOfArray == true)
            {
                pBean.getDeviceParameter().BitOffset = CalcBitOffsetForArrayT(pFixedLengthRestricted, pBean.getDeviceParameter().ParamSubIndex, pBean.getDeviceParameter().BitLength, pBean.getDeviceParameter().DataType);
            }

            // A record replaces the total instead of adding to it. Its items were recursed in the
            // branch above and added their own bits first, so the record's declared size wins. For
            // example, items of 8 and 16 bits raise the total to 24, and a record bitLength of 32
            // then sets it to 32.
            if ((pBean.getDeviceParameter().DataType != null) && (pBean.getDeviceParameter().DataType.Equals("RecordT")))
            {
                variableBitLength = pBean.getDeviceParameter().BitLength;
            }
            else if ((pBean.getDeviceParameter().DataType != null) && (!pBean.getDeviceParameter().DataType.Equals("ArrayT")))
            {
                // Ermittle die bitLength
                if (variableBitLength == null)
                {
                    variableBitLength = 0;
                }

                // Prüfung, nur nicht gruppierte Subindices dürfen beachtet werden und u.A. nicht doppelt!
                if ((pBean.getDeviceParameter().ParamSubIndex == null) || ((pBean.getDeviceParameter().ParamSubIndex != null) && (!processedSubindecesForVariableBitLength.Contains((int)pBean.getDeviceParameter().ParamSubIndex))))
                {
                    // The bit count comes from the parameter data set above, so the type branch
                    // has to run before this step.
                    int localBitLength = CalcBitLength(pBean.getDeviceParameter());
                    variableBitLength = variableBitLength + localBitLength;

                    if (pBean.getDeviceParameter().ParamSubIndex != null)
                    {
                        // The subindex is recorded only after its bits are added, which keeps the
                        // first entry with a given subindex as the one counted.
                        processedSubindecesForVariableBitLength.Add((int)pBean.getDeviceParameter().ParamSubIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Converts one enumeration value or range object into a SingleValueDto for the parent's
        /// subindex and appends it to the inherited listSingleValue. Single values fill value,
        /// ranges fill valueLower and valueUpper. The name is the text id when present and ""
        /// otherwise. Objects of any other type add nothing.
        /// </summary>
        protected void processAbstractValue(DeviceParameterDto pParentParameter, object pValue)
        {
            if (pValue is UIntegerValueT)
            {
                UIntegerValueT uintegerValueT = (UIntegerValueT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.Value;
                // Integer values use the default ToString, which yields plain digits such as "42"
                // or "-5".
                sv.value = uintegerValueT.value.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (uintegerValueT.Name != null)
                {
                    sv.name = uintegerValueT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                // Entries are appended in the order of the type's item list.
                // getSystemValueButtonName later searches them in that order.
                listSingleValue.Add(sv);
            }
            else if (pValue is UIntegerValueRangeT)
            {
                UIntegerValueRangeT uintegerValueRangeT = (UIntegerValueRangeT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.ValueRange;
                // Both bounds are stored as text, and a range entry has no single value of its
                // own.
                sv.valueLower = uintegerValueRangeT.lowerValue.ToString();
                sv.valueUpper = uintegerValueRangeT.upperValue.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (uintegerValueRangeT.Name != null)
                {
                    sv.name = uintegerValueRangeT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is IntegerValueT)
            {
                IntegerValueT integerValueT = (IntegerValueT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.Value;
                sv.value = integerValueT.value.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (integerValueT.Name != null)
                {
                    sv.name = integerValueT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is IntegerValueRangeT)
            {
                IntegerValueRangeT integerValueRangeT = (IntegerValueRangeT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.ValueRange;
                sv.valueLower = integerValueRangeT.lowerValue.ToString();
                sv.valueUpper = integerValueRangeT.upperValue.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (integerValueRangeT.Name != null)
                {
                    sv.name = integerValueRangeT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is Float32ValueRangeT)
            {
                Float32ValueRangeT float32ValueRangeT = (Float32ValueRangeT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.ValueRange;
                // Float bounds are written with the invariant culture, so 0.5 becomes "0.5" in any
                // locale. This matches the invariant double.Parse used when getEditEntry scales
                // min and max.
                sv.valueLower = float32ValueRangeT.lowerValue.ToString(CultureInfo.InvariantCulture);
                sv.valueUpper = float32ValueRangeT.upperValue.ToString(CultureInfo.InvariantCulture);

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (float32ValueRangeT.Name != null)
                {
                    sv.name = float32ValueRangeT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is BooleanValueT)
            {
                BooleanValueT booleanValueT = (BooleanValueT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.Value;
                // Boolean values keep the casing of their ToString result. Combo keys, by
                // contrast, are lower-cased in processComboBoxElements.
                sv.value = booleanValueT.value.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (booleanValueT.Name != null)
                {
                    sv.name = booleanValueT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is IoddStandardObjects_1_1.UIntegerValueT)
            {
                IoddStandardObjects_1_1.UIntegerValueT uintegerValueT = (IoddStandardObjects_1_1.UIntegerValueT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.Value;
                // The standard-model unsigned value is stored the same way as the IoddObjects_1_1
                // one.
                sv.value = uintegerValueT.value.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (uintegerValueT.Name != null)
                {
                    sv.name = uintegerValueT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is IoddStandardObjects_1_1.UIntegerValueRangeT)
            {
                IoddStandardObjects_1_1.UIntegerValueRangeT uintegerValueRangeT = (IoddStandardObjects_1_1.UIntegerValueRangeT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.ValueRange;
                // Standard-model range bounds, stored as text the same way as the other ranges.
                sv.valueLower = uintegerValueRangeT.lowerValue.ToString();
                sv.valueUpper = uintegerValueRangeT.upperValue.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (uintegerValueRangeT.Name != null)
                {
                    sv.name = uintegerValueRangeT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is IoddStandardObjects_1_1.IntegerValueT)
            {
                IoddStandardObjects_1_1.IntegerValueT integerValueT = (IoddStandardObjects_1_1.IntegerValueT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.Value;
                // Standard-model signed integer value.
                sv.value = integerValueT.value.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (integerValueT.Name != null)
                {
                    sv.name = integerValueT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is IoddStandardObjects_1_1.IntegerValueRangeT)
            {
                IoddStandardObjects_1_1.IntegerValueRangeT integerValueRangeT = (IoddStandardObjects_1_1.IntegerValueRangeT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.ValueRange;
                // Standard-model signed integer range.
                sv.valueLower = integerValueRangeT.lowerValue.ToString();
                sv.valueUpper = integerValueRangeT.upperValue.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (integerValueRangeT.Name != null)
                {
                    sv.name = integerValueRangeT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
            else if (pValue is IoddStandardObjects_1_1.BooleanValueT)
            {
                IoddStandardObjects_1_1.BooleanValueT booleanValueT = (IoddStandardObjects_1_1.BooleanValueT)pValue;
                SingleValueDto sv = new SingleValueDto(pParentParameter.ParamSubIndex);
                sv.valueType = SingleValueDto.ValueType.Value;
                // Standard-model boolean value. There is no standard-model float range branch, so
                // such an object adds nothing.
                sv.value = booleanValueT.value.ToString();

                // nur in Parsermenu 1.1 verfügbar, nicht in 1.0
                if (booleanValueT.Name != null)
                {
                    sv.name = booleanValueT.Name.textId;
                }
                else
                {
                    sv.name = "";
                }

                listSingleValue.Add(sv);
            }
        }

        /// <summary>
        /// A null item array means the type defines no values; it returns without adding anything.
        /// Otherwise every item is forwarded to processAbstractValue in order.
        /// </summary>
        protected void getAbstractValues(DeviceParameterDto pParentParameter, AbstractValueT[] pItems)
        {
            if (pItems == null)
            {
                return;
            }

            foreach (AbstractValueT item in pItems)
            {
                processAbstractValue(pParentParameter, item);
            }
        }

        /// <summary>
        /// Overload for the standard-model value arrays, with the same null handling and order.
        /// </summary>
        protected void getAbstractValues(DeviceParameterDto pParentParameter, IoddStandardObjects_1_1.AbstractValueT[] pItems)
        {
            if (pItems == null)
            {
                return;
            }

            foreach (IoddStandardObjects_1_1.AbstractValueT item in pItems)
            {
                processAbstractValue(pParentParameter, item);
            }
        }

        /// <summary>
        /// Builds the edit view for one parameter. It finds the stored entry, decides read-only
        /// state, localizes name and description, fills the combo and sets valueFoundInEnum, then
        /// computes min and max. After that it takes one of three paths: an early return for a
        /// "Button" display format, a scaling path when the rule has a gradient or offset, or an
        /// enum and raw path. Work is done on a copy of the caller's DTO, while the stored entry
        /// receives the caller's Value.
        /// </summary>
        public DeviceParameterEditEntryDto getEditEntry(DeviceParameterDto deviceParamDto, DeviceParameterConversationRuleDto conversationRule, string locale, string buttonValue, string descriptionIdButton)
        {
            // geändert am 15.11.19 , es kann passieren das die Subindex-Items parallel existieren
            // und der falsche Wert per editieren gesetzt wird
            DeviceParameterDto deviceParameterDto = deviceParamDto.shallowCopy();
            // The stored entry supplies the type object, the description id and the fully dotted
            // parameter name. The copy supplies the current Value and DefaultValue.
            DeviceParameterExtendedDto devParaExtDto = GetExtendedDto(deviceParameterDto);
            if (devParaExtDto == null)
            {
                throw new Exception("DeviceParameterDto not found inside of variable.");
            }

            // A null rule is replaced by an empty one, so the later member calls such as
            // getGradientAsString and UnitCode can run without null checks.
            conversationRule = conversationRule == null ? new DeviceParameterConversationRuleDto() : conversationRule;

            // A rule's AccessRight, when present, decides on its own: "ro" makes the parameter
            // read-only and any other value makes it writable, even if the parameter itself is
            // read-only. Only the copy receives "ro".
            bool readOnly = conversationRule.AccessRight == null ? deviceParameterDto.isReadOnly() : "ro".Equals(conversationRule.AccessRight);
            if (readOnly)
            {
                deviceParameterDto.AccessRights = "ro";
            }

            string descriptionLocalized = GetLocalizedDescription(devParaExtDto, locale, descriptionIdButton);

            // The name is localized from the stored entry's Parameter, which for record items
            // already carries the dotted item suffix.
            string parameterName = localize(mIoddDeviceDto, locale, devParaExtDto.getDeviceParameter().Parameter);
            // value and editField are instance fields shared with the combo helpers, so they are
            // reset here before initComboBox can set them.
            value = "INVALID";
            editField = "";
            string defaultValue = "";
            // Bounds come from the range entries for this subindex and may be empty. Empty bounds
            // are filled from the data type further down, but only for non-enums.
            string minValue = getLowerValue(deviceParameterDto.ParamSubIndex);
            string maxValue = getUpperValue(deviceParameterDto.ParamSubIndex);
            string unitLocalized = "";
            bool is_enum = containsEnums(deviceParameterDto.ParamSubIndex);

            // The caller's value is copied into the stored entry before initComboBox, because
            // processComboBoxElements matches against the stored entry's Value. This step changes
            // the stored entry itself.
            devParaExtDto.getDeviceParameter().Value = deviceParameterDto.Value;

            // This call sets valueFoundInEnum and, on a match, value and editField, so it has to
            // come before every later test of valueFoundInEnum.
            ComboboxStringListDto combo = initComboBox(devParaExtDto, locale);
            var deviceParameterDtoDefaultValue = deviceParameterList[0].getDeviceParameter().DefaultValue;

            // lade die buttonValue/DisplayFormat aus der conversationRule
            string displayFormat = null;
            if (conversationRule != null)
            {
                displayFormat = conversationRule.DisplayFormat;
            }

            // weitere notwendige Daten zur Darstellung
            double? minValueNumber = null;
            string minValueText = null;
            double? maxValueNumber = null;
            string maxValueText = null;
            // True when the subindex has enumeration entries and range entries at the same time.
            // The enum path then shows the numeric key instead of the enum text.
            bool isEnumWithValueRange = is_enum && isValueRange(deviceParameterDto.ParamSubIndex);
            ButtonValueDto buttonObject = null;

            // gradient defaults to 1 and offset to 0. Text that does not parse with the invariant
            // culture silently leaves the default. For example, gradient "0.1" with offset "-40"
            // maps a raw 500 to 500 × 0.1 − 40 = 10.
            string gradientText = conversationRule.getGradientAsString();
            double gradient = 1d;
            if (gradientText != null)
            {
                try
                {
                    gradient = double.Parse(gradientText, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // empty on purpose
                }
            }

            string offsetText = conversationRule.getOffsetAsString();
            double offset = 0d;
            if (offsetText != null)
            {
                try
                {
                    offset = double.Parse(offsetText, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // empty on purpose
                }
            }

            // The unit text is looked up even when UnitCode is null, and the scaling path looks it
            // up again.
            string unitCode = conversationRule.UnitCode;
            unitLocalized = mIoddDeviceDto.getUnitText(unitCode);
            bool isDataTypeString = devParaExtDto.getDeviceParameter().IsKindOfDatatypeString();

            // For strings, min is 0 and max is the BitLength. For example, BitLength 16 gives min
            // "0" and max "16". If BitLength is null, both stay null.
            if (isDataTypeString)
            {
                maxValueNumber = devParaExtDto.getDeviceParameter().BitLength;
                maxValueText = (maxValueNumber != null) ? maxValueNumber.ToString() : null;
                minValueNumber = (maxValueNumber != null) ? 0 : null;
                minValueText = (minValueNumber != null) ? minValueNumber.ToString() : null;
            }
            else
            {
                // run only for non-strings
                try
                {
                    // Decimals depend on gradient, display format, unit and data type. min, max,
                    // value and default are all rounded and formatted with this count.
                    int? decimals = IoddParser.getDecimalsForGradientOrDisplayFormat(gradient, displayFormat, unitCode, devParaExtDto.getDeviceParameter().DataType);

                    // Only non-enum parameters without declared bounds fall back to the data
                    // type's limits. A data type that cannot be resolved from its name leaves the
                    // bound empty.
                    if (string.IsNullOrEmpty(minValue) && (!is_enum))
                    {
                        Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents.IDataType dt = Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents.IDataType.GetDataTypeForName(devParaExtDto.getDeviceParameter());
                        if (dt != null)
                        {
                            double? dtMinValue = dt.GetMinValidValue();

                            if (dtMinValue != null)
                            {
                                minValue = dt.GetMinValidValue().Value.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(maxValue) && (!is_enum))
                    {
                        Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents.IDataType dt = Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents.IDataType.GetDataTypeForName(devParaExtDto.getDeviceParameter());
                        if (dt != null)
                        {
                            double? dtMaxValue = dt.GetMaxValidValue();

                            if (dtMaxValue != null)
                            {
                                maxValue = dt.GetMaxValidValue().Value.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    // Bounds are scaled like values: parsed with the invariant culture, multiplied
                    // by gradient, offset added, rounded and formatted for the locale. For
                    // example, "0" and "1000" with gradient 0.1 give 0 and 100. One try covers
                    // both bounds, so a failure on min leaves max unset as well.
                    if (!string.IsNullOrEmpty(minValue))
                    {
                        double tmp = IoddParser.RoundNumber(double.Parse(minValue, CultureInfo.InvariantCulture) * gradient + offset, decimals);

                        minValueNumber = tmp;
                        minValueText = IoddParser.FormatNumber(tmp, decimals, locale);
                    }

                    if (!string.IsNullOrEmpty(maxValue))
                    {
                        double tmp = IoddParser.RoundNumber(double.Parse(maxValue, CultureInfo.InvariantCulture) * gradient + offset, decimals);

                        maxValueNumber = tmp;
                        maxValueText = IoddParser.FormatNumber(tmp, decimals, locale);
                    }
                }
                catch
                {
                    // empty on purpose
                }
            }

            // to handle Device-Event-Status-Code
            // EventCodes are not present inside of ioddParser object, but inside of IoddEventHelper.
            if (IoddParser.isEventParameter(deviceParameterDto))
            {
                // Event parameters get their combo and texts from the event list instead of the
                // type's enumeration. That call also forces valueFoundInEnum to true.
                combo = HandleDetailedDeviceStateParameter(deviceParameterDto, locale, combo);
            }

            // Scaling applies only when the rule sets a gradient or an offset. It is skipped when
            // the value matched an enum that also has ranges, and that case goes to the enum and
            // raw path below.
            if (((conversationRule.Gradient != null) || (conversationRule.Offset != null)) && !(valueFoundInEnum && isEnumWithValueRange))
            {
                try
                {
                    // "Dec" and fixed-decimal formats go on to number formatting. "Button" returns
                    // early. Any other format is only logged and then also goes on to number
                    // formatting.
                    if ((displayFormat != null) && (!displayFormat.Equals(DISPLAYFORMAT_DEC)) && (!isDisplayFormatDecimalFixed(displayFormat)))
                    {
                        if (!displayFormat.Equals(DISPLAYFORMAT_BUTTON))
                        {
                            _logger.LogWarning("Display format was defined, but isn't 'Dec' or 'Button' but '" + displayFormat + "'");
                        }
                        else
                        {
                            // es handelt sich um einen Button, wenn das Diplayformat 'Button' ist.
                            buttonObject = getButtonName(buttonValue, devParaExtDto, locale);
                            // The button path returns a new DTO built from the stored entry with
                            // the resolved button value, and without min or max. If getButtonName
                            // yields null, reading its name throws and the outer catch below falls
                            // back to raw values.
                            string resolvedValue = mIoddDeviceDto.getButtonValue(conversationRule.ParentMenuId, conversationRule.VariableId, buttonValue);
                            DeviceParameterDto dpDto = new DeviceParameterDto(devParaExtDto.getDeviceParameter());
                            dpDto.Value = resolvedValue;
                            return new DeviceParameterEditEntryDto(dpDto, parameterName, buttonObject.name, unitLocalized, isEnumWithValueRange, readOnly, conversationRule, buttonObject.diplayFormat, descriptionLocalized, null, null, null, null, null, false);
                        }
                    }

                    // Strings are never scaled. The thrown exception jumps to the outer catch,
                    // which copies the raw Value and DefaultValue. Value is set to empty first, so
                    // a null string value shows as "".
                    if (isDataTypeString)
                    {
                        // run only for strings
                        if (deviceParameterDto.Value == null)
                        {
                            deviceParameterDto.Value = string.Empty;
                        }

                        throw new ArgumentOutOfRangeException();
                    }

                    try
                    {
                        int? decimals = IoddParser.getDecimalsForGradientOrDisplayFormat(gradient, displayFormat, unitCode, devParaExtDto.getDeviceParameter().DataType);

                        try
                        {
                            // The raw value is scaled, for example "250" with gradient 0.1 gives
                            // 25. It is rounded and formatted into both value and editField only
                            // when no enum entry matched. On an enum match, the texts set by
                            // processComboBoxElements stay.
                            double tmp = double.Parse(deviceParameterDto.Value, CultureInfo.InvariantCulture) * gradient + offset;

                            if (!valueFoundInEnum)
                            {
                                tmp = IoddParser.RoundNumber(tmp, decimals);
                                value = IoddParser.FormatNumber(tmp, decimals, locale);
                                editField = value;
                            }
                        }
                        catch
                        {
                            // A value that is not a number, or a null value, is shown as is, with
                            // null shown as "".
                            value = (deviceParameterDto.Value == null) ? "" : deviceParameterDto.Value;
                            editField = (deviceParameterDto.Value == null) ? "" : deviceParameterDto.Value;
                        }

                        try
                        {
                            // The copy's DefaultValue is preferred and the stored entry's is the
                            // fallback, and it is scaled like the value. If parsing or scaling
                            // fails, the copy's raw DefaultValue is used, which can be null.
                            defaultValue = IoddParser.FormatNumber(IoddParser.RoundNumber(double.Parse(deviceParameterDto.DefaultValue ?? devParaExtDto.getDeviceParameter().DefaultValue, CultureInfo.InvariantCulture) * gradient + offset, decimals), decimals, locale);
                        }
                        catch
                        {
                            defaultValue = deviceParameterDto.DefaultValue;
                        }
                    }
                    catch
                    {
                        // Reached when computing decimals throws. The raw value is used, and the
                        // default is taken only when a value exists.
                        if (deviceParameterDto.Value == null)
                        {
                            value = "";
                            editField = "";
                        }
                        else
                        {
                            value = deviceParameterDto.Value;
                            editField = deviceParameterDto.Value;
                            defaultValue = deviceParameterDto.DefaultValue;
                        }
                    }

                    if (unitCode != null)
                    {
                        // run only for non-strings
                        unitLocalized = mIoddDeviceDto.getUnitText(unitCode);
                    }
                }
                catch (Exception)
                {
                    // Catch-all for the scaling path, including the deliberate string exception:
                    // raw Value and DefaultValue are shown unchanged.
                    value = deviceParameterDto.Value;
                    editField = deviceParameterDto.Value;
                    defaultValue = deviceParameterDto.DefaultValue;
                }
            }
            else
            {
                // The enum selection runs only on an enum match with a combo, and not for event
                // parameters, whose combo was already selected by
                // HandleDetailedDeviceStateParameter. In every other case value is the raw text.
                if (valueFoundInEnum && (combo != null) && (!IoddParser.isEventParameter(deviceParameterDto)))
                {
                    // Boolean values may arrive as "true" or "false" in any casing, while combo
                    // keys may be "0" or "1". For example, "False" selects key "0".
                    if ("BooleanT".Equals(deviceParameterDto.DataType))
                    {
                        if ((deviceParameterDto.Value != null) && deviceParameterDto.Value.ToLower(CultureInfo.InvariantCulture).Equals("false"))
                        {
                            combo.select("0");
                        }
                        else if ((deviceParameterDto.Value != null) && deviceParameterDto.Value.ToLower(CultureInfo.InvariantCulture).Equals("true"))
                        {
                            combo.select("1");
                        }
                        else
                        {
                            combo.select(deviceParameterDto.Value);
                        }
                    }
                    else
                    {
                        combo.select(deviceParameterDto.Value);
                    }

                    if (combo.getSelectedEntry() != null)
                    {
                        // An enum that also has ranges shows the numeric key. A plain enum shows
                        // the localized text.
                        if (isEnumWithValueRange)
                        {
                            value = combo.getSelectedEntry().Key;
                        }
                        else
                        {
                            value = combo.getSelectedEntry().Value;
                        }
                    }
                    else
                    {
                        value = deviceParameterDto.Value;
                    }
                }
                else
                {
                    value = deviceParameterDto.Value;
                }

                // In this path editField always ends up as the raw value, replacing the key set by
                // processComboBoxElements.
                editField = deviceParameterDto.Value;

                // The default value is mapped through the combo the same way as the value. If the
                // lookup throws, the raw DefaultValue is kept.
                try
                {
                    if (isEnumWithValueRange)
                    {
                        defaultValue = combo.getEntry(deviceParameterDto.DefaultValue).Key;
                    }
                    else
                    {
                        defaultValue = combo.getEntry(deviceParameterDto.DefaultValue).Value;
                    }
                }
                catch
                {
                    defaultValue = deviceParameterDto.DefaultValue;
                }
            }

            DeviceParameterEditEntryDto deviceParameterEditEntry = null;
            // A button value passed by the caller takes precedence. Its button object replaces the
            // plain entry when it resolves to a non-null result.
            if (buttonValue != null)
            {
                buttonObject = getButtonName(buttonValue, devParaExtDto, locale);
            }

            if (buttonObject != null)
            {
                deviceParameterEditEntry = new DeviceParameterEditEntryDto(deviceParameterDto, parameterName, buttonObject.name, unitLocalized, isEnumWithValueRange, readOnly, conversationRule, buttonObject.diplayFormat, descriptionLocalized, minValueNumber, maxValueNumber, minValueText, maxValueText, buttonValue, false);
            }
            else
            {
                // zähle aktuellen 'Parameternamen' hoch, wenn es sich um ein Array handelt
                if ((devParaExtDto.getDeviceParameter().PartOfArray) && (devParaExtDto.getDeviceParameter().ParamSubIndex != null))
                {
                    parameterName = parameterName + " [" + devParaExtDto.getDeviceParameter().ParamSubIndex + "]";
                }

                // Without an enum match, named range texts may replace the numeric edit text and
                // default. An empty replacement keeps the numbers, and value itself is not
                // replaced.
                if (!valueFoundInEnum)
                {
                    // d.h. es wurde kein Wert in einem Enum gefunden und der Wert ist gleich
                    // Endpointposition in diesem Fall wird der Text mit min und max gesetzt bzw. geaendert
                    if (MayReplaceValueText(deviceParameterDto))
                    {
                        string valueText = GetReplacementTextLocalizedForValueRange(deviceParameterDto.Value, deviceParameterDto.ParamSubIndex, mIoddDeviceDto, locale);

                        if (!String.IsNullOrEmpty(valueText))
                        {
                            editField = valueText;
                        }

                        string defText = GetReplacementTextLocalizedForValueRange(deviceParameterDto.DefaultValue, deviceParameterDto.ParamSubIndex, mIoddDeviceDto, locale);
                        if (!String.IsNullOrEmpty(defText))
                        {
                            defaultValue = defText;
                        }
                    }
                }

                deviceParameterEditEntry = new DeviceParameterEditEntryDto(deviceParameterDto, parameterName, value, unitLocalized, isEnumWithValueRange, readOnly, conversationRule, displayFormat, descriptionLocalized, minValueNumber, maxValueNumber, minValueText, maxValueText, defaultValue, false);
            }

            // The combo, filled or empty, is attached to the returned entry.
            if (combo != null)
            {
                deviceParameterEditEntry.Combo = combo;
            }

            return deviceParameterEditEntry;
        }

        /// <summary>
        /// Builds the texts for a device status parameter from the event list for this vendor and
        /// device. Value and DefaultValue are converted to hex text, and the four characters
        /// starting at index 2 are read as a base-16 event code. For example, hex text "AB1234CD"
        /// gives "1234", which is 4660.
        /// </summary>
        private ComboboxStringListDto HandleDetailedDeviceStateParameter(DeviceParameterDto pDeviceParameterDto, string locale, ComboboxStringListDto cb)
        {
            Dictionary<int, IoddEventDto> eventList = IoddEventHelper.GetEvents(mIoddDeviceDto.getVendorId(), mIoddDeviceDto.getDeviceId(), locale);

            int? paramValue = null;
            int? paramDefault = null;
            // One try covers both conversions. A failure on Value, such as text shorter than six
            // characters or non-hex digits, leaves both codes null.
            try
            {
                if (!string.IsNullOrEmpty(pDeviceParameterDto.Value))
                {
                    string tmp = IoddConversationHelper.convertFromOctetStringToHex(pDeviceParameterDto.Value);
                    paramValue = Convert.ToInt32(tmp.Substring(2, 4), 16);
                }

                if (!string.IsNullOrEmpty(pDeviceParameterDto.DefaultValue))
                {
                    string tmp = IoddConversationHelper.convertFromOctetStringToHex(pDeviceParameterDto.DefaultValue);
                    paramDefault = Convert.ToInt32(tmp.Substring(2, 4), 16);
                }
            }
            catch
            {
                // empty on purpose
            }

            IoddEventDto ioddEventDto;

            // Wert an stelle 1 im Array, ergibt den aktuellen Geraetestatus
            if (paramValue != null && eventList.TryGetValue((int)paramValue, out ioddEventDto))
            {
                editField = ioddEventDto.NameTranslated;

                cb = new ComboboxStringListDto();
                cb.add(paramValue.ToString(), ioddEventDto.NameTranslated);
                cb.select(paramValue.ToString());
            }

            // This is set even when no event code matched. getEditEntry therefore skips the
            // min/max text replacement, and skips scaling for enums that also have ranges.
            valueFoundInEnum = true;

            // Wert an stelle 2 im Array, ergibt den aktuellen Geraetestatus
            if (paramDefault != null && eventList.TryGetValue((int)paramDefault, out ioddEventDto))
            {
                pDeviceParameterDto.DefaultValue = ioddEventDto.NameTranslated;
                if (paramValue == null || !eventList.ContainsKey((int)paramValue))
                {
                    editField = ioddEventDto.NameTranslated;

                    cb = new ComboboxStringListDto();
                    cb.add(paramDefault.ToString(), ioddEventDto.NameTranslated);
                    cb.select(paramDefault.ToString());
                }
            }

            return cb;
        }

        /// <summary>
        /// Description priority is: the entry's own description id, then the variable's inherited
        /// descriptionId, then the last dotted element of the parameter name, then "". A non-empty
        /// button description id overrides all of these.
        /// </summary>
        private string GetLocalizedDescription(DeviceParameterExtendedDto deviceParameterExtendedDto, string locale, string descriptionIdButton)
        {
            string description = null;
            if (deviceParameterExtendedDto.getDescriptionId() != null)
            {
                description = localize(mIoddDeviceDto, locale, deviceParameterExtendedDto.getDescriptionId());
            }
            else if (descriptionId != null)
            {
                description = localize(mIoddDeviceDto, locale, descriptionId);
            }
            else if (deviceParameterExtendedDto.getDeviceParameter().Parameter.Contains("."))
            {
                description = localizeLastElement(mIoddDeviceDto, locale, deviceParameterExtendedDto.getDeviceParameter().Parameter);
            }
            else
            {
                description = "";
            }

            if (!string.IsNullOrEmpty(descriptionIdButton))
            {
                description = localize(mIoddDeviceDto, locale, descriptionIdButton);
            }

            return description;
        }

        /// <summary>
        /// Candidates must match DataId and ParamIndex. With a requested subindex, only an entry
        /// with the same subindex matches, and entries without a subindex are skipped. Without a
        /// subindex, an entry with an equal DefaultValue is preferred and the first candidate is
        /// the fallback. When no DefaultValue is given, the first candidate is taken. Returns null
        /// if nothing matches.
        /// </summary>
        private DeviceParameterExtendedDto GetExtendedDto(DeviceParameterDto pDeviceParameterDto)
        {
            DeviceParameterExtendedDto deviceParameterExtendedDto = null;
            foreach (DeviceParameterExtendedDto it in deviceParameterList)
            {
                if (it.getDeviceParameter().DataId.Equals(pDeviceParameterDto.DataId) && (it.getDeviceParameter().ParamIndex == pDeviceParameterDto.ParamIndex))
                {
                    // handelt es ich um eine Variable ohne Subindex-Zugriff?
                    if (pDeviceParameterDto.ParamSubIndex != null)
                    {
                        if (it.getDeviceParameter().ParamSubIndex != null)
                        {
                            if (it.getDeviceParameter().ParamSubIndex == pDeviceParameterDto.ParamSubIndex)
                            {
                                deviceParameterExtendedDto = it;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (pDeviceParameterDto.DefaultValue != null)
                        {
                            if ((it.getDeviceParameter().DefaultValue != null) && (it.getDeviceParameter().DefaultValue.Equals(pDeviceParameterDto.DefaultValue)))
                            {
                                deviceParameterExtendedDto = it;
                                break;
                            }

                            // Only the first candidate becomes the fallback, and an exact
                            // DefaultValue match further on still replaces it through the break.
                            if (deviceParameterExtendedDto == null)
                            {
                                // Fallback
                                deviceParameterExtendedDto = it;
                            }
                        }
                        else
                        {
                            // So kann bestimmt werden ob es sich um ein RecordT.Item handelt, was weiter nicht tangiert ist
                            deviceParameterExtendedDto = it;
                            break;
                        }
                    }
                }
            }

            return deviceParameterExtendedDto;
        }

        /// <summary>
        /// Searches listSingleValue in order for a single value, not a range, equal to buttonValue
        /// and returns its name, which may be "". Returns "" when nothing matches.
        /// </summary>
        public string getSystemValueButtonName(string buttonValue)
        {
            foreach (SingleValueDto value in listSingleValue)
            {
                if ((value.valueType == SingleValueDto.ValueType.Value) && (value.value.Equals(buttonValue)))
                {
                    return value.name;
                }
            }

            return "";
        }

        /// <summary>
        /// Builds a button for a system-command reference or a data item reference whose value
        /// equals buttonValue. It returns null when the value differs, and also for an unknown
        /// type, which is logged.
        /// </summary>
        public ButtonValueDto getSystemValueButtonObject(string buttonValue, object obj, string locale)
        {
            ButtonValueDto buttonDto = null;
            if (obj is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StdSingleValueRefT)
            {
                if (((Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StdSingleValueRefT)obj).value.Equals(buttonValue))
                {
                    // The standard-model reference takes the button name from the
                    // "STD_D_SystemCommand" datatype when it is defined. Otherwise it uses the
                    // system command variable's single values and also fills the description.
                    // getVariablePerId must then return a variable.
                    DatatypeDto_1_1 datatypeDto = mIoddDeviceDto.getDatatypePerId("STD_D_SystemCommand");
                    if (datatypeDto == null)
                    {
                        VariableInterface variableDto = mIoddDeviceDto.getVariablePerId(PARAMETER_ID_SYSTEMCOMMAND);
                        string name = variableDto.getSystemValueButtonName(buttonValue);
                        buttonDto = new ButtonValueDto();
                        buttonDto.buttonValue = buttonValue;
                        buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                        buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, name);
                        if (!String.IsNullOrEmpty(variableDto.getDescriptionId()))
                        {
                            buttonDto.description = mIoddDeviceDto.getLocalizedText(locale, variableDto.getDescriptionId());
                        }

                        return buttonDto;
                    }
                    else
                    {
                        buttonDto = new ButtonValueDto();
                        buttonDto.buttonValue = buttonValue;
                        buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                        buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, datatypeDto.getButtonName(buttonValue));
                        return buttonDto;
                    }
                }
            }
            else if (obj is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdSingleValueRefT)
            {
                if (((Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdSingleValueRefT)obj).value.Equals(buttonValue))
                {
                    DatatypeDto_1_1 datatypeDto = mIoddDeviceDto.getDatatypePerId("STD_D_SystemCommand");
                    buttonDto = new ButtonValueDto();
                    buttonDto.buttonValue = buttonValue;
                    buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                    // The IoddObjects_1_1 reference uses the same two name sources but sets no
                    // description.
                    buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, datatypeDto != null ? datatypeDto.getButtonName(buttonValue) : mIoddDeviceDto.getVariablePerId(PARAMETER_ID_SYSTEMCOMMAND).getSystemValueButtonName(buttonValue));
                    return buttonDto;
                }
            }
            else if (obj is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StdDataItemRefTSingleValue)
            {
                Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StdDataItemRefTSingleValue pStdDataItemSV = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.StdDataItemRefTSingleValue)obj;
                if (pStdDataItemSV.value.Equals(buttonValue))
                {
                    // Data item buttons show the raw value unless a Name is present, in which case
                    // the text id is stored and its localized text shown.
                    buttonDto = new ButtonValueDto();
                    buttonDto.buttonValue = buttonValue;
                    buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                    buttonDto.name = buttonValue;
                    if (pStdDataItemSV.Name != null)
                    {
                        buttonDto.textId = pStdDataItemSV.Name.textId;
                        buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, pStdDataItemSV.Name.textId);
                    }

                    return buttonDto;
                }
            }
            else if (obj is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdDataItemRefTSingleValue)
            {
                Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdDataItemRefTSingleValue pDataItemSV = (Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdDataItemRefTSingleValue)obj;
                if (pDataItemSV.value.Equals(buttonValue))
                {
                    buttonDto = new ButtonValueDto();
                    buttonDto.buttonValue = buttonValue;
                    buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                    buttonDto.name = buttonValue;
                    if (pDataItemSV.Name != null)
                    {
                        buttonDto.textId = pDataItemSV.Name.textId;
                        buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, pDataItemSV.Name.textId);
                    }

                    return buttonDto;
                }
            }
            else
            {
                _logger.LogWarning("getSystemValueButtonObject 1.1 data type unknown: " + obj);
            }

            return buttonDto;
        }

        /// <summary>
        /// Fills a new combo from the enumeration items of number and boolean types and sets
        /// valueFoundInEnum from the match result. Strings, octet strings, references and float
        /// ranges return an empty combo and leave valueFoundInEnum untouched. Beans that went
        /// through processItem already hold resolved datatypes.
        /// </summary>
        private ComboboxStringListDto initComboBox(DeviceParameterExtendedDto pDeviceParameterExtendedDto, string pLocale)
        {
            object deviceParameterIs = pDeviceParameterExtendedDto.getIoddFileObject();

            ComboboxStringListDto combo = new ComboboxStringListDto();

            if (deviceParameterIs is UIntegerT)
            {
                UIntegerT uinteger = (UIntegerT)deviceParameterIs;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, combo, uinteger.Items, pLocale);
            }
            else if (deviceParameterIs is IntegerT)
            {
                IntegerT integeris = (IntegerT)deviceParameterIs;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, combo, integeris.Items, pLocale);
            }
            else if (deviceParameterIs is Float32T)
            {
                Float32T floatIs = (Float32T)deviceParameterIs;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, combo, floatIs.Items, pLocale);
            }
            else if (deviceParameterIs is Float32ValueRangeT)
            {
                // Not used
            }
            else if (deviceParameterIs is BooleanT)
            {
                BooleanT booleanis = (BooleanT)deviceParameterIs;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, combo, booleanis.SingleValue, pLocale);
            }
            else if (deviceParameterIs is StringT)
            {
                // Not used
            }
            else if (deviceParameterIs is OctetStringT)
            {
                // Not used
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.UIntegerT)
            {
                IoddStandardObjects_1_1.UIntegerT uinteger = (IoddStandardObjects_1_1.UIntegerT)deviceParameterIs;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, combo, uinteger.Items, pLocale);
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.IntegerT)
            {
                IoddStandardObjects_1_1.IntegerT integeris = (IoddStandardObjects_1_1.IntegerT)deviceParameterIs;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, combo, integeris.Items, pLocale);
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.BooleanT)
            {
                IoddStandardObjects_1_1.BooleanT booleanis = (IoddStandardObjects_1_1.BooleanT)deviceParameterIs;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, combo, booleanis.SingleValue, pLocale);
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.Float32T)
            {
                IoddStandardObjects_1_1.Float32T floatIs = (IoddStandardObjects_1_1.Float32T)deviceParameterIs;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, combo, floatIs.Items, pLocale);
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.StringT)
            {
                // Not used
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.OctetStringT)
            {
                // Not used
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.StdSingleValueRefT)
            {
                // Not used
            }
            else if (deviceParameterIs is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdSingleValueRefT)
            {
                // Not used
            }
            else if (deviceParameterIs is StdDataItemRefTSingleValue)
            {
                // Not used
            }
            else
            {
                _logger.LogWarning("initComboBox 1.1 data type unknown: " + deviceParameterIs);
            }

            return combo;
        }

        /// <summary>
        /// Adds one combo entry per single value: the key is the value text and the shown text is
        /// the localized Name text id, or the value itself. Range items add nothing. Then the first
        /// entry whose key equals the bean value is selected, sets value and editField, and yields
        /// true. A null bean value still fills the combo but returns false.
        /// </summary>
        private bool processComboBoxElements(string pBeanvalue, ComboboxStringListDto pComboxBox, Object[] pValueArray, string pLocale)
        {
            if (pValueArray == null)
            {
                return false;
            }

            string key, value;
            foreach (Object item in pValueArray)
            {
                key = null;
                value = null;
                if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.UIntegerValueT)
                {
                    UIntegerValueT uintegerValueT = (UIntegerValueT)item;
                    key = uintegerValueT.value.ToString();

                    value = null;
                    if (uintegerValueT.Name != null)
                    {
                        value = uintegerValueT.Name.textId;
                    }
                    else
                    {
                        value = uintegerValueT.value.ToString();
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.UIntegerValueRangeT)
                {
                    UIntegerValueRangeT uintegerValueRangeT = (UIntegerValueRangeT)item;
                    // Vorerst wird ValueRange nicht verwendet im Zusammenhang mit einem Enum.
                    // Evtl. ist aber eine spaetere Verwendung moeglich.
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.IntegerValueT)
                {
                    IntegerValueT integerValueT = (IntegerValueT)item;
                    key = integerValueT.value.ToString();

                    value = null;
                    if (integerValueT.Name != null)
                    {
                        value = integerValueT.Name.textId;
                    }
                    else
                    {
                        value = integerValueT.value.ToString();
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.IntegerValueRangeT)
                {
                    IntegerValueRangeT integerValueRangeT = (IntegerValueRangeT)item;
                    // Vorerst wird ValueRange nicht verwendet im Zusammenhang mit einem Enum.
                    // Evtl. ist aber eine spaetere Verwendung moeglich.
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.Float32ValueRangeT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.Float32ValueRangeT float32ValueRangeT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.Float32ValueRangeT)item;
                    // Vorerst wird ValueRange nicht verwendet im Zusammenhang mit einem Enum.
                    // Evtl. ist aber eine spaetere Verwendung moeglich.
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.BooleanValueT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.BooleanValueT booleanValueT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.BooleanValueT)item;
                    // Boolean keys are lower-cased so that they compare with the lower-case "true"
                    // and "false" used below.
                    key = (booleanValueT.value.ToString().ToLower(CultureInfo.InvariantCulture));

                    value = null;
                    if (booleanValueT.Name != null)
                    {
                        value = booleanValueT.Name.textId;
                    }
                    else
                    {
                        value = booleanValueT.value.ToString();
                    }

                    // Either the bean value or the key is converted so both use the same form. For
                    // example, key "1" with bean "true" turns the bean into "1", and key "true"
                    // with bean "0" turns the key into "1". A converted bean value stays converted
                    // for later items.
                    if ((isBooleanNumber(key) && isBooleanText(pBeanvalue)))
                    {
                        if ("true".Equals(pBeanvalue))
                        {
                            pBeanvalue = "1";
                        }
                        else if ("false".Equals(pBeanvalue))
                        {
                            pBeanvalue = "0";
                        }
                    }
                    else if ((isBooleanText(key) && isBooleanNumber(pBeanvalue)))
                    {
                        if ("true".Equals(key))
                        {
                            key = "1";
                        }
                        else if ("false".Equals(key))
                        {
                            key = "0";
                        }
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueT uintegerValueT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueT)item;
                    key = uintegerValueT.value.ToString();

                    value = null;
                    if (uintegerValueT.Name != null)
                    {
                        value = uintegerValueT.Name.textId;
                    }
                    else
                    {
                        value = uintegerValueT.value.ToString();
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueRangeT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueRangeT uintegerValueRangeT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueRangeT)item;
                    // Vorerst wird ValueRange nicht verwendet im Zusammenhang mit einem Enum.
                    // Evtl. ist aber eine spaetere Verwendung moeglich.
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueT integerValueT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueT)item;
                    key = integerValueT.value.ToString();

                    value = null;
                    if (integerValueT.Name != null)
                    {
                        value = integerValueT.Name.textId;
                    }
                    else
                    {
                        value = integerValueT.value.ToString();
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueRangeT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueRangeT integerValueRangeT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueRangeT)item;
                    // Vorerst wird ValueRange nicht verwendet im Zusammenhang mit einem Enum.
                    // Evtl. ist aber eine spaetere Verwendung moeglich.
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.BooleanValueT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.BooleanValueT booleanValueT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.BooleanValueT)item;
                    key = (booleanValueT.value.ToString().ToLower(CultureInfo.InvariantCulture));

                    value = null;
                    if (booleanValueT.Name != null)
                    {
                        value = booleanValueT.Name.textId;
                    }
                    else
                    {
                        value = booleanValueT.value.ToString();
                    }

                    if ((isBooleanNumber(key) && isBooleanText(pBeanvalue)))
                    {
                        if ("true".Equals(pBeanvalue))
                        {
                            pBeanvalue = "1";
                        }
                        else if ("false".Equals(pBeanvalue))
                        {
                            pBeanvalue = "0";
                        }
                    }
                    else if ((isBooleanText(key) && isBooleanNumber(pBeanvalue)))
                    {
                        if ("true".Equals(key))
                        {
                            key = "1";
                        }
                        else if ("false".Equals(key))
                        {
                            key = "0";
                        }
                    }
                }
                else
                {
                    _logger.LogWarning("processComboBoxElements unknown value type: " + item);
                }

                // Text ids and raw values both go through the device's localization before being
                // stored.
                value = mIoddDeviceDto.getLocalizedText(pLocale, value);
                if (key != null)
                {
                    pComboxBox.add(key, value);
                }
            }

            if (pBeanvalue == null)
            {
                return false;
            }
            else
            {
                foreach (ComboboxStringEntryDto entry in pComboxBox.ComboboxStringEntryList)
                {
                    if (pBeanvalue.Equals(entry.Key))
                    {
                        // The field is written through this because the local variable value hides
                        // it.
                        this.value = entry.Value;
                        editField = entry.Key;
                        entry.Selected = true;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the button text for buttonValue among the enumeration items of the bean's type, or
        /// through a standard-model datatype reference. The name is localized and falls back to the
        /// raw buttonValue when localization returns null. A missing display format becomes
        /// "Button". Returns null for types with no branch.
        /// </summary>
        private ButtonValueDto getButtonName(string buttonValue, DeviceParameterExtendedDto pDeviceParameterExtendedDto, string locale)
        {
            object deviceParameterIs = pDeviceParameterExtendedDto.getIoddFileObject();

            ButtonValueDto result = null;
            if (deviceParameterIs is UIntegerT)
            {
                UIntegerT uinteger = (UIntegerT)deviceParameterIs;
                result = getButtonName(buttonValue, uinteger.Items);
            }
            else if (deviceParameterIs is IntegerT)
            {
                IntegerT integeris = (IntegerT)deviceParameterIs;
                result = getButtonName(buttonValue, integeris.Items);
            }
            else if (deviceParameterIs is BooleanT)
            {
                BooleanT booleanis = (BooleanT)deviceParameterIs;
                result = getButtonName(buttonValue, booleanis.SingleValue);
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.UIntegerT)
            {
                IoddStandardObjects_1_1.UIntegerT uinteger = (IoddStandardObjects_1_1.UIntegerT)deviceParameterIs;
                result = getButtonName(buttonValue, uinteger.Items);
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.IntegerT)
            {
                IoddStandardObjects_1_1.IntegerT integeris = (IoddStandardObjects_1_1.IntegerT)deviceParameterIs;
                result = getButtonName(buttonValue, integeris.Items);
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.BooleanT)
            {
                IoddStandardObjects_1_1.BooleanT booleanis = (IoddStandardObjects_1_1.BooleanT)deviceParameterIs;
                result = getButtonName(buttonValue, booleanis.SingleValue);
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.StdSingleValueRefT)
            {
                // Not used
            }
            else if (deviceParameterIs is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.StdSingleValueRefT)
            {
                // Not used
            }
            else if (deviceParameterIs is StdDataItemRefTSingleValue)
            {
                // Not used
            }
            else if (deviceParameterIs is IoddStandardObjects_1_1.DatatypeRefT)
            {
                IoddStandardObjects_1_1.DatatypeRefT datatypeRef_is = (IoddStandardObjects_1_1.DatatypeRefT)deviceParameterIs;
                DatatypeDto_1_1 datatype = mIoddDeviceDto.getDatatypePerId(datatypeRef_is.datatypeId);

                result = new ButtonValueDto();
                result.name = datatype.getButtonName(buttonValue);
            }
            else
            {
                _logger.LogWarning("getButtonName 1.1 data type unknown: " + deviceParameterIs);
            }

            if (result != null)
            {
                result.name = mIoddDeviceDto.getLocalizedText(locale, result.name);
                if (result.name == null)
                {
                    result.name = buttonValue;
                }

                if (result.diplayFormat == null)
                {
                    result.diplayFormat = DISPLAYFORMAT_BUTTON;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for a null button value or item array. Otherwise the name starts as
        /// buttonValue and is replaced by the Name text id of the first named item whose value text
        /// matches. Booleans compare ignoring case, so "true" matches "True". dataType is set only
        /// on a match.
        /// </summary>
        private ButtonValueDto getButtonName(string buttonValue, Object[] pValueArray)
        {
            if (buttonValue == null)
            {
                return null;
            }

            if (pValueArray == null)
            {
                return null;
            }

            ButtonValueDto result = new ButtonValueDto();
            result.diplayFormat = null;
            result.name = buttonValue;

            foreach (Object item in pValueArray)
            {
                if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.UIntegerValueT)
                {
                    UIntegerValueT uintegerValueT = (UIntegerValueT)item;
                    if (uintegerValueT.Name != null)
                    {
                        if (buttonValue.Equals(uintegerValueT.value.ToString()))
                        {
                            result.name = uintegerValueT.Name.textId;
                            result.dataType = "UIntegerT";
                            break;
                        }
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.IntegerValueT)
                {
                    IntegerValueT integerValueT = (IntegerValueT)item;
                    if (integerValueT.Name != null)
                    {
                        if (buttonValue.Equals(integerValueT.value.ToString()))
                        {
                            result.name = integerValueT.Name.textId;
                            result.dataType = "IntegerT";
                            break;
                        }
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.BooleanValueT)
                {
                    BooleanValueT booleanValueT = (BooleanValueT)item;
                    if (booleanValueT.Name != null)
                    {
                        if (buttonValue.Equals(booleanValueT.value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.name = booleanValueT.Name.textId;
                            result.dataType = "BooleanT";
                            break;
                        }
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueT uintegerValueT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.UIntegerValueT)item;
                    if (uintegerValueT.Name != null)
                    {
                        if (buttonValue.Equals(uintegerValueT.value.ToString()))
                        {
                            result.name = uintegerValueT.Name.textId;
                            result.dataType = "UIntegerT";
                            break;
                        }
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueT integerValueT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.IntegerValueT)item;
                    if (integerValueT.Name != null)
                    {
                        if (buttonValue.Equals(integerValueT.value.ToString()))
                        {
                            result.name = integerValueT.Name.textId;
                            result.dataType = "IntegerT";
                            break;
                        }
                    }
                }
                else if (item is Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.BooleanValueT)
                {
                    Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.BooleanValueT booleanValueT = (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1.BooleanValueT)item;
                    if (booleanValueT.Name != null)
                    {
                        if (buttonValue.Equals(booleanValueT.value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.name = booleanValueT.Name.textId;
                            result.dataType = "BooleanT";
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Exact, case-sensitive checks; "True" and "01" are neither a boolean number nor a boolean
        /// text.
        /// </summary>
        private bool isBooleanNumber(string value)
        {
            return ("0".Equals(value) || ("1".Equals(value)));
        }

        private bool isBooleanText(string value)
        {
            return ("true".Equals(value) || ("false".Equals(value)));
        }

        /// <summary>
        /// Fixed-decimal formats are recognized by their prefix, so any text starting with
        /// DISPLAYFORMAT_DECIMAL_FIXED matches. Null does not match.
        /// </summary>
        private bool isDisplayFormatDecimalFixed(string displayFormat)
        {
            if (displayFormat == null)
            {
                return false;
            }

            return displayFormat.StartsWith(DISPLAYFORMAT_DECIMAL_FIXED);
        }

        /// <summary>
        /// Reads the subindex access flag from record and array types in both models. Any other
        /// type, including an unresolved datatype reference, gives false.
        /// </summary>
        protected bool subindexAccessSupported(object pIoddFileObject)
        {
            if (pIoddFileObject is RecordT)
            {
                return ((RecordT)pIoddFileObject).subindexAccessSupported;
            }
            else if (pIoddFileObject is IoddStandardObjects_1_1.RecordT)
            {
                return ((IoddStandardObjects_1_1.RecordT)pIoddFileObject).subindexAccessSupported;
            }
            else if (pIoddFileObject is ArrayT)
            {
                return ((ArrayT)pIoddFileObject).subindexAccessSupported;
            }
            else if (pIoddFileObject is IoddStandardObjects_1_1.ArrayT)
            {
                return ((IoddStandardObjects_1_1.ArrayT)pIoddFileObject).subindexAccessSupported;
            }

            return false;
        }
    }
}
