/*
 * Turns IODD datatype objects from the two model families, IoddObjects_1_0_1 and
 * IoddStandardObjects_1_0_1, into flat DeviceParameterDto entries, and later builds a
 * DeviceParameterEditEntryDto for one of those entries. processItem walks a datatype tree
 * recursively. It sets DataType and BitLength on each parameter, adds record items and array
 * elements as child beans, sends enumerated values and ranges through getAbstractValues and
 * processAbstractValue into listSingleValue, and keeps a running variableBitLength. getEditEntry
 * runs afterwards and needs deviceParameterList to be filled: it finds the matching entry, fills a
 * combobox with initComboBox and processComboBoxElements, and applies gradient and offset to the
 * value and its limits. The instance fields value, editField and valueFoundInEnum are shared
 * working state between getEditEntry and the combobox helpers, so the order of those calls
 * matters. The button helpers look up display names for command values in the device model.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    /// Abstrakte Basisklasse für Variablen in IODD 1.0 und IODD 1.0.1.
    /// </summary>
    /// <seealso cref="AbstractVariableDto" />
    [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
    internal abstract class AbstractVariableDto_1_0_1 : AbstractVariableDto
    {
        //Variables
        //##########

        protected List<DeviceParameterExtendedDto> deviceParameterList = new List<DeviceParameterExtendedDto>();
        /// <summary>
        /// Device model used to resolve DatatypeRefT ids, to look up unit texts, localized texts
        /// and button values, and to reach other variables such as the SystemCommand variable.
        /// Every path through processItem or getEditEntry that touches a reference, a unit or a
        /// text reads it, so it must be set before those methods run.
        /// </summary>
        protected IoddDeviceDto_1_0_1 mIoddDeviceDto;

        /// <summary>
        /// Subindices whose bit length has already been added to variableBitLength. The list is
        /// kept for the life of the instance and is never cleared here, so each subindex counts
        /// once across all processItem calls, whether it comes from an array element or a record
        /// item. Parameters with a null subindex are never recorded and are added every time.
        /// </summary>
        private List<int> processedSubindecesForVariableBitLength = new List<int>();

        /// <summary>
        /// Set by initComboBox, through processComboBoxElements, and only for integer, float and
        /// boolean datatypes. It is true when the current value equals one of the enumerated keys.
        /// getEditEntry reads it afterwards to keep enumeration text from being rescaled by
        /// gradient and offset, and to skip the value-range replacement text.
        /// </summary>
        protected bool valueFoundInEnum;

        /// <summary>
        /// Shared by getEditEntry and processComboBoxElements: a combobox match writes the display
        /// text into value and the key into editField. getEditEntry resets both, lets the combobox
        /// step fill them, then overwrites or keeps them before building its result, so each call
        /// on an instance replaces what the previous call left.
        /// </summary>
        protected string value;
        protected string editField = "";

        /// <summary>
        /// Running bit length of the variable, null until processItem first meets a parameter with
        /// a DataType that is not "ArrayT". Leaf types add CalcBitLength once per unseen subindex.
        /// A RecordT replaces the total with its declared bitLength after its items have been
        /// walked.
        /// </summary>
        protected int? variableBitLength = null;



        //Methods
        //##########

        protected void processItem(List<DeviceParameterExtendedDto> subParameterList, DeviceParameterExtendedDto pBean, int? pFixedLengthRestricted = null)
        {
            // Branches on the runtime type of the bean's IODD object, with parallel branches for
            // both model families. Scalar types set DataType and BitLength on the bean's
            // DeviceParameterDto and pass their value and range items to getAbstractValues.
            // RecordT and ArrayT add one child bean per item or element to subParameterList and
            // recurse into it. A DatatypeRefT is resolved in place and the same bean is processed
            // again. Types with no branch leave DataType untouched before the shared offset and
            // bit-length steps at the end.
            if(pBean.getIoddFileObject() is UIntegerT)
            {
                UIntegerT datatype = (UIntegerT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "UIntegerT";
                // For the integer types the width comes from the declared bitLength. It later
                // drives CalcBitLength and, for array elements, CalcBitOffsetForArrayT.
                pBean.getDeviceParameter().BitLength = datatype.bitLength;
                getAbstractValues(pBean.getDeviceParameter(), datatype.Items);
            }
            else if(pBean.getIoddFileObject() is IntegerT)
            {
                IntegerT datatype = (IntegerT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "IntegerT";
                pBean.getDeviceParameter().BitLength = datatype.bitLength;
                getAbstractValues(pBean.getDeviceParameter(), datatype.Items);
            }
            else if(pBean.getIoddFileObject() is Float32T)
            {
                Float32T datatype = (Float32T)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "Float32T";
                // The float width is fixed at 32 bits instead of being read from the object, in
                // both model families.
                pBean.getDeviceParameter().BitLength = 32;
                getAbstractValues(pBean.getDeviceParameter(), datatype.Items);
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.Float32T)
            {
                IoddStandardObjects_1_0_1.Float32T datatype = (IoddStandardObjects_1_0_1.Float32T)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "Float32T";
                pBean.getDeviceParameter().BitLength = 32;
                getAbstractValues(pBean.getDeviceParameter(), datatype.Items);
            }
            else if(pBean.getIoddFileObject() is BooleanT)
            {
                BooleanT datatype = (BooleanT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "BooleanT";
                // Booleans get a BitLength of 0 here, not a width from the object; whatever
                // CalcBitLength makes of that is what enters variableBitLength.
                pBean.getDeviceParameter().BitLength = 0;

                // Value is derived only when a SingleValue list and a DefaultValue both exist, and
                // only from the first SingleValue entry, so a non-null list must hold at least one
                // entry. Example: a first value of true prints "True", lowercases to "true" and
                // gives Value "1"; false gives "0"; a null bool? prints "" and Value becomes "".
                if(datatype.SingleValue != null)
                {
                    if(pBean.getDeviceParameter().DefaultValue != null)
                    {
                        bool? boolValue = datatype.SingleValue[0].value;
                        if(("true").Equals(boolValue.ToString().ToLower(CultureInfo.InvariantCulture)))
                        {
                            pBean.getDeviceParameter().Value = "1";
                        }
                        else
                        {
                            boolValue = datatype.SingleValue[0].value;
                            if(("false").Equals(boolValue.ToString().ToLower(CultureInfo.InvariantCulture)))
                            {
                                pBean.getDeviceParameter().Value = "0";
                            }
                            else
                            {
                                boolValue = datatype.SingleValue[0].value;
                                pBean.getDeviceParameter().Value = boolValue.ToString().ToLower(CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
                // Every SingleValue entry, not only the first one read above, becomes a
                // SingleValueDto in listSingleValue.
                getAbstractValues(pBean.getDeviceParameter(), datatype.SingleValue);
            }
            else if(pBean.getIoddFileObject() is IoddObjects_1_0_1.StringT)
            {
                IoddObjects_1_0_1.StringT datatype = (IoddObjects_1_0_1.StringT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "StringT";
                // BitLength in stringT weglassen
                if(pFixedLengthRestricted != null && !pBean.getDeviceParameter().PartOfArray)
                {
                    pBean.getDeviceParameter().BitLength = pFixedLengthRestricted;
                }
                else
                {
                    pBean.getDeviceParameter().BitLength = datatype.fixedLength;
                }
            }
            else if(pBean.getIoddFileObject() is IoddObjects_1_0_1.OctetStringT)
            {
                IoddObjects_1_0_1.OctetStringT datatype = (IoddObjects_1_0_1.OctetStringT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "OctetStringT";
                // BitLength in stringT weglassen
                if(pFixedLengthRestricted != null && !pBean.getDeviceParameter().PartOfArray)
                {
                    pBean.getDeviceParameter().BitLength = pFixedLengthRestricted;
                }
                else
                {
                    pBean.getDeviceParameter().BitLength = datatype.fixedLength;
                }
            }
            else if(pBean.getIoddFileObject() is IoddObjects_1_0_1.TimeT)
            {
                // TimeT and TimeSpanT contribute no value list. Both get a fixed 64-bit width,
                // which feeds the same offset and bit-length steps as the other types.
                _ = (TimeT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "TimeT";
                pBean.getDeviceParameter().BitLength = 64;
            }
            else if(pBean.getIoddFileObject() is IoddObjects_1_0_1.TimeSpanT)
            {
                _ = (TimeSpanT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "TimeSpanT";
                pBean.getDeviceParameter().BitLength = 64;
            }
            else if(pBean.getIoddFileObject() is RecordT)
            {
                RecordT datatype = (RecordT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "RecordT";
                pBean.getDeviceParameter().BitLength = datatype.bitLength;
                // A record is never treated as an array element, even when the ArrayT branch
                // created it as one. The PartOfArray offset step at the end is therefore skipped
                // for the record itself.
                pBean.getDeviceParameter().PartOfArray = false;

                // Each RecordItem becomes a child bean built with the DeviceParameterDto
                // constructor from the record's parameter. It gets the item's bitOffset and
                // subindex, and BitLength is cleared so the recursive call sets it from the item's
                // own type. A named item appends "." and its textId to the parameter name;
                // GetLocalizedDescription later detects that dot.
                foreach(RecordItemT var in datatype.RecordItem)
                {
                    DeviceParameterDto pd = new DeviceParameterDto(pBean.getDeviceParameter());
                    pd.PartOfArray = false;
                    pd.BitOffset = var.bitOffset;
                    pd.ParamSubIndex = var.subindex;
                    pd.BitLength = null;
                    if(var.Name != null)
                    {
                        pd.Parameter = pd.Parameter + "." + var.Name.textId;
                    }
                    DeviceParameterExtendedDto childBean = new DeviceParameterExtendedDto(pd, var.Item);
                    // RecordT: element restricted auslesen
                    if(var.accessRightRestrictionSpecified)
                    {
                        pd.AccessRights = var.accessRightRestriction.ToString();
                    }
                    // The child is added before the recursion, so in subParameterList each record
                    // item comes before anything its own type adds, such as nested record items or
                    // array elements.
                    subParameterList.Add(childBean);

                    // The record's restriction, if any, is passed unchanged to every item, so
                    // string items that are not array elements take it as their BitLength.
                    processItem(subParameterList, childBean, pFixedLengthRestricted);
                }
            }
            else if(pBean.getIoddFileObject() is DatatypeRefT)
            {
                DatatypeRefT datatype = (DatatypeRefT)pBean.getIoddFileObject();
                // The referenced id is looked up in the device model, and the bean's IODD object
                // is replaced by the resolved datatype object. The recursive call then handles the
                // concrete type on the same bean, and later readers of getIoddFileObject, such as
                // initComboBox and getButtonName, also see the resolved type.
                DatatypeDto_1_0_1 idDtoRef = mIoddDeviceDto.getDatatypePerId(datatype.datatypeId);
                pBean.setIoddFileObject(idDtoRef.getIoddObject());
                processItem(subParameterList, pBean, pFixedLengthRestricted);
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.UIntegerT)
            {
                IoddStandardObjects_1_0_1.UIntegerT datatype = (IoddStandardObjects_1_0_1.UIntegerT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "UIntegerT";
                pBean.getDeviceParameter().BitLength = datatype.bitLength;
                getAbstractValues(pBean.getDeviceParameter(), datatype.Items);
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.IntegerT)
            {
                IoddStandardObjects_1_0_1.IntegerT datatype = (IoddStandardObjects_1_0_1.IntegerT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "IntegerT";
                pBean.getDeviceParameter().BitLength = datatype.bitLength;
                getAbstractValues(pBean.getDeviceParameter(), datatype.Items);
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.BooleanT)
            {
                IoddStandardObjects_1_0_1.BooleanT datatype = (IoddStandardObjects_1_0_1.BooleanT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "BooleanT";
                pBean.getDeviceParameter().BitLength = 0;

                if(datatype.SingleValue != null)
                {
                    if(pBean.getDeviceParameter().DefaultValue != null)
                    {
                        bool? boolValue = datatype.SingleValue[0].value;
                        if(("true").Equals(boolValue.ToString().ToLower(CultureInfo.InvariantCulture)))
                        {
                            pBean.getDeviceParameter().Value = "1";
                        }
                        else
                        {
                            boolValue = datatype.SingleValue[0].value;
                            if(("false").Equals(boolValue.ToString().ToLower(CultureInfo.InvariantCulture)))
                            {
                                pBean.getDeviceParameter().Value = "0";
                            }
                            else
                            {
                                boolValue = datatype.SingleValue[0].value;
                                pBean.getDeviceParameter().Value = boolValue.ToString().ToLower(CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
                getAbstractValues(pBean.getDeviceParameter(), datatype.SingleValue);
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.StringT)
            {
                IoddStandardObjects_1_0_1.StringT datatype = (IoddStandardObjects_1_0_1.StringT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "StringT";
                // BitLength in stringT weglassen
                if(pFixedLengthRestricted != null && !pBean.getDeviceParameter().PartOfArray)
                {
                    pBean.getDeviceParameter().BitLength = pFixedLengthRestricted;
                }
                else
                {
                    pBean.getDeviceParameter().BitLength = datatype.fixedLength;
                }
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.OctetStringT)
            {
                IoddStandardObjects_1_0_1.OctetStringT datatype = (IoddStandardObjects_1_0_1.OctetStringT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "OctetStringT";
                // BitLength in stringT weglassen
                if(pFixedLengthRestricted != null && !pBean.getDeviceParameter().PartOfArray)
                {
                    pBean.getDeviceParameter().BitLength = pFixedLengthRestricted;
                }
                else
                {
                    pBean.getDeviceParameter().BitLength = datatype.fixedLength;
                }
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.RecordT)
            {
                IoddStandardObjects_1_0_1.RecordT datatype = (IoddStandardObjects_1_0_1.RecordT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "RecordT";
                pBean.getDeviceParameter().BitLength = datatype.bitLength;
                pBean.getDeviceParameter().PartOfArray = false;

                foreach(IoddStandardObjects_1_0_1.RecordItemT var in datatype.RecordItem)
                {
                    DeviceParameterDto pd = new DeviceParameterDto(pBean.getDeviceParameter());
                    pd.PartOfArray = false;
                    pd.BitOffset = var.bitOffset;
                    pd.ParamSubIndex = var.subindex;
                    pd.BitLength = null;
                    if(var.Name != null)
                    {
                        pd.Parameter = pd.Parameter + "." + var.Name.textId;
                    }
                    DeviceParameterExtendedDto childBean = new DeviceParameterExtendedDto(pd, var.Item);
                    // RecordT: element restricted auslesen
                    if(var.accessRightRestrictionSpecified)
                    {
                        pd.AccessRights = var.accessRightRestriction.ToString();
                    }
                    subParameterList.Add(childBean);

                    processItem(subParameterList, childBean, pFixedLengthRestricted);
                }
            }

            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.ArrayT)
            {
                IoddStandardObjects_1_0_1.ArrayT datatype = (IoddStandardObjects_1_0_1.ArrayT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "ArrayT";

                Object childObject = datatype.Item;

                // The element count comes from a restriction passed down by an enclosing call if
                // there is one, otherwise from the declared count. Example: count 4 with no
                // restriction creates four element beans with subindices 1 to 4.
                int countElements = 0;
                if(pFixedLengthRestricted != null)
                {
                    countElements = (int)pFixedLengthRestricted;
                }
                else
                {
                    countElements = datatype.count;
                }

                // Every element bean shares the array's single element type object. It is flagged
                // PartOfArray with a 1-based subindex and gets the count as
                // pFixedLengthRestricted, so the offset step at the end of the recursive call can
                // place it within the array.
                for(int i = 1;i <= countElements;i++)
                {
                    DeviceParameterDto bean = new DeviceParameterDto(pBean.getDeviceParameter());
                    bean.PartOfArray = true;
                    bean.ParamSubIndex = i;
                    DeviceParameterExtendedDto childBean = new DeviceParameterExtendedDto(bean, childObject);

                    subParameterList.Add(childBean);

                    processItem(subParameterList, childBean, countElements);
                }
            }
            else if(pBean.getIoddFileObject() is ArrayT)
            {
                ArrayT datatype = (ArrayT)pBean.getIoddFileObject();
                pBean.getDeviceParameter().DataType = "ArrayT";

                Object childObject = datatype.Item;

                int countElements = 0;
                if(pFixedLengthRestricted != null)
                {
                    countElements = (int)pFixedLengthRestricted;
                }
                else
                {
                    countElements = datatype.count;
                }

                for(int i = 1;i <= countElements;i++)
                {
                    DeviceParameterDto bean = new DeviceParameterDto(pBean.getDeviceParameter());
                    bean.PartOfArray = true;
                    bean.ParamSubIndex = i;
                    DeviceParameterExtendedDto childBean = new DeviceParameterExtendedDto(bean, childObject);

                    subParameterList.Add(childBean);

                    processItem(subParameterList, childBean, countElements);
                }
            }
            else if(pBean.getIoddFileObject() is StdSingleValueRefT)
            {
                // A standard single-value reference produces one child flagged PartOfArray, with
                // DataType "StringT" and the reference's value as DefaultValue. The child keeps
                // the reference object, is not recursed into, and the bean itself gets no DataType
                // in this branch.
                StdSingleValueRefT datatype = (StdSingleValueRefT)pBean.getIoddFileObject();
                DeviceParameterDto bean = new DeviceParameterDto(pBean.getDeviceParameter());
                bean.PartOfArray = true;
                bean.DataType = "StringT";
                bean.DefaultValue = datatype.value;
                DeviceParameterExtendedDto childBean = new DeviceParameterExtendedDto(bean, pBean.getIoddFileObject());
                subParameterList.Add(childBean);
            }
            else if(pBean.getIoddFileObject() is StdDataItemRefTSingleValue)
            {
                // Same handling as the single-value reference above: one string child holding the
                // reference's value as its default, and no recursion.
                StdDataItemRefTSingleValue datatype = (StdDataItemRefTSingleValue)pBean.getIoddFileObject();
                DeviceParameterDto bean = new DeviceParameterDto(pBean.getDeviceParameter());
                bean.PartOfArray = true;
                bean.DataType = "StringT";
                bean.DefaultValue = datatype.value;
                DeviceParameterExtendedDto childBean = new DeviceParameterExtendedDto(bean, pBean.getIoddFileObject());
                subParameterList.Add(childBean);
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.DatatypeRefT)
            {
                IoddStandardObjects_1_0_1.DatatypeRefT datatype = (IoddStandardObjects_1_0_1.DatatypeRefT)pBean.getIoddFileObject();
                DatatypeDto_1_0_1 offlineDatatypeDto = mIoddDeviceDto.getDatatypePerId(datatype.datatypeId);
                pBean.setIoddFileObject(offlineDatatypeDto.getIoddObject());
                processItem(subParameterList, pBean, pFixedLengthRestricted);
            }
            else if(pBean.getIoddFileObject() is ProcessDataOutUnionT)
            {
                // Process-data unions are recognised but set nothing, so the bean's DataType stays
                // as it was, and the bit-length step below depends on that earlier value.
                _ = (ProcessDataOutUnionT)pBean.getIoddFileObject();
            }
            else if(pBean.getIoddFileObject() is IoddStandardObjects_1_0_1.ProcessDataOutUnionT)
            {
                _ = (IoddStandardObjects_1_0_1.ProcessDataOutUnionT)pBean.getIoddFileObject();
            }

            // Runs after the type branch has set BitLength and DataType. For array elements the
            // offset is derived from the count passed in as pFixedLengthRestricted, the element's
            // 1-based subindex, its bit length and its type. Non-array parameters keep the offset
            // they already had, which for record items is the item's bitOffset.
            if(pBean.getDeviceParameter().PartOfArray)
            {
                pBean.getDeviceParameter().BitOffset = CalcBitOffsetForArrayT(
                pFixedLengthRestricted, pBean.getDeviceParameter().ParamSubIndex, pBean.getDeviceParameter().BitLength,
                pBean.getDeviceParameter().DataType);
            }

            // A RecordT sets the total to its own declared length. This pass runs after its items
            // have returned, so it replaces what they added. Example: a record with bitLength 16
            // and items at subindices 1 and 2 first adds each item's CalcBitLength, then resets
            // variableBitLength to 16. ArrayT beans and beans without a DataType add nothing
            // themselves; arrays count only through their elements.
            if(pBean.getDeviceParameter().DataType != null && ("RecordT").Equals(pBean.getDeviceParameter().DataType))
            {
                variableBitLength = pBean.getDeviceParameter().BitLength;
            }
            else
                if(pBean.getDeviceParameter().DataType != null && !("ArrayT").Equals(pBean.getDeviceParameter().DataType))
            {
                // The first contribution starts the total at 0, so a variable with no leaf types
                // keeps variableBitLength null.
                if(variableBitLength == null)
                {
                    variableBitLength = 0;
                }
                // Skips a subindex already counted. Example: an array of three UIntegerT elements
                // adds CalcBitLength once each for subindices 1, 2 and 3. Another parameter that
                // later arrives with subindex 2 adds nothing, and one with a null subindex always
                // adds.
                if(pBean.getDeviceParameter().ParamSubIndex == null || !processedSubindecesForVariableBitLength.Contains(pBean.getDeviceParameter().ParamSubIndex.Value))
                {
                    variableBitLength = variableBitLength + CalcBitLength(pBean.getDeviceParameter());

                    if(pBean.getDeviceParameter().ParamSubIndex != null)
                    {
                        processedSubindecesForVariableBitLength.Add(pBean.getDeviceParameter().ParamSubIndex.Value);
                    }
                }
            }
        }


        protected void processAbstractValue(DeviceParameterDto pParentParameter, Object pValue)
        {
            // Turns one IODD value item into a SingleValueDto in the inherited listSingleValue,
            // tagged with the parent's ParamSubIndex so entries of different record items or array
            // elements stay apart. Single values become ValueType.Value with their value as text.
            // Ranges become ValueType.ValueRange with lower and upper bounds. A missing Name gives
            // "" rather than null. Items of any other type add nothing.
            if(pValue is UIntegerValueT)
            {
                UIntegerValueT beitem = (UIntegerValueT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.Value;
                svd.value = beitem.value.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is UIntegerValueRangeT)
            {
                UIntegerValueRangeT beitem = (UIntegerValueRangeT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.ValueRange;
                svd.valueLower = beitem.lowerValue.ToString();
                svd.valueUpper = beitem.upperValue.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is IntegerValueT)
            {
                IntegerValueT beitem = (IntegerValueT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.Value;
                svd.value = beitem.value.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is IntegerValueRangeT)
            {
                IntegerValueRangeT beitem = (IntegerValueRangeT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.ValueRange;
                svd.valueLower = beitem.lowerValue.ToString();
                svd.valueUpper = beitem.upperValue.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is Float32ValueRangeT)
            {
                Float32ValueRangeT beitem = (Float32ValueRangeT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.ValueRange;
                // Float bounds are formatted with the invariant culture, so they always use a
                // decimal point whatever the thread culture is. The integer bounds above use plain
                // ToString.
                svd.valueLower = beitem.lowerValue.ToString(CultureInfo.InvariantCulture);
                svd.valueUpper = beitem.upperValue.ToString(CultureInfo.InvariantCulture);
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is BooleanValueT)
            {
                BooleanValueT beitem = (BooleanValueT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.Value;
                svd.value = beitem.value.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is IoddStandardObjects_1_0_1.UIntegerValueT)
            {
                IoddStandardObjects_1_0_1.UIntegerValueT beitem = (IoddStandardObjects_1_0_1.UIntegerValueT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.Value;
                svd.value = beitem.value.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is IoddStandardObjects_1_0_1.UIntegerValueRangeT)
            {
                IoddStandardObjects_1_0_1.UIntegerValueRangeT beitem = (IoddStandardObjects_1_0_1.UIntegerValueRangeT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.ValueRange;
                svd.valueLower = beitem.lowerValue.ToString();
                svd.valueUpper = beitem.upperValue.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is IoddStandardObjects_1_0_1.IntegerValueT)
            {
                IoddStandardObjects_1_0_1.IntegerValueT beitem = (IoddStandardObjects_1_0_1.IntegerValueT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.Value;
                svd.value = beitem.value.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is IoddStandardObjects_1_0_1.IntegerValueRangeT)
            {
                IoddStandardObjects_1_0_1.IntegerValueRangeT beitem = (IoddStandardObjects_1_0_1.IntegerValueRangeT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.ValueRange;
                svd.valueLower = beitem.lowerValue.ToString();
                svd.valueUpper = beitem.upperValue.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
            else if(pValue is IoddStandardObjects_1_0_1.BooleanValueT)
            {
                IoddStandardObjects_1_0_1.BooleanValueT beitem = (IoddStandardObjects_1_0_1.BooleanValueT)pValue;
                SingleValueDto svd = new SingleValueDto(pParentParameter.ParamSubIndex);
                svd.valueType = SingleValueDto.ValueType.Value;
                svd.value = beitem.value.ToString();
                if(beitem.Name != null)
                {
                    svd.name = beitem.Name.textId;
                }
                else
                {
                    svd.name = "";
                }
                listSingleValue.Add(svd);
            }
        }


        protected void getAbstractValues(DeviceParameterDto pParentParameter, AbstractValueT[] pItems)
        {
            // A null items array is a no-op. Otherwise items go to processAbstractValue in array
            // order, so listSingleValue keeps the declaration order of each datatype.
            if(pItems == null)
            {
                return;
            }

            foreach(AbstractValueT beValue in pItems)
            {
                processAbstractValue(pParentParameter, beValue);
            }
        }


        protected void getAbstractValues(DeviceParameterDto pParentParameter, IoddStandardObjects_1_0_1.AbstractValueT[] pItems)
        {
            // Same as the overload above, for the standard model family, whose abstract value base
            // type is separate; both end in the same processAbstractValue.
            if(pItems == null)
            {
                return;
            }

            foreach(IoddStandardObjects_1_0_1.AbstractValueT item in pItems)
            {
                processAbstractValue(pParentParameter, item);
            }
        }

        public DeviceParameterEditEntryDto getEditEntry(DeviceParameterDto pDeviceParameterDto, DeviceParameterConversationRuleDto conversationRule, string locale, string buttonValue)
        {
            // Forwards to the five-argument overload with a null button description.
            return getEditEntry(pDeviceParameterDto, conversationRule, locale, buttonValue, null);
        }

        public DeviceParameterEditEntryDto getEditEntry(
        DeviceParameterDto deviceParamDto,
        DeviceParameterConversationRuleDto conversationRule,
        string locale, string buttonValue, string buttonDescription)
        {
            // Changes below, such as forcing AccessRights to "ro" or filling an empty Value, go to
            // the object returned by shallowCopy rather than to deviceParamDto itself. The steps
            // then run in this order: find the extended entry, decide whether it is editable,
            // localize the names, fill the combobox (which may set value, editField and
            // valueFoundInEnum), compute the limits, then either scale by gradient and offset or
            // map through the enumeration, and finally wrap everything in a
            // DeviceParameterEditEntryDto.
            DeviceParameterDto dto = deviceParamDto.shallowCopy();

            // Das prelocalisierte devideParameterExtendedDto bestimmen
            DeviceParameterExtendedDto deviceParameterExtendedDto = GetExtendedDto(dto);

            // Raised when no entry in deviceParameterList matches on DataId and ParamIndex; see
            // GetExtendedDto for how a match is chosen.
            if(deviceParameterExtendedDto == null)
            {
                throw new Exception("DeviceParameterDto not found inside of variable.");
            }

            // A missing rule becomes an empty default rule, so the later reads of AccessRight,
            // Gradient, Offset and UnitCode work on an object.
            conversationRule = conversationRule ?? new DeviceParameterConversationRuleDto();

            // Prüfen, ob die Variable schreibbar ist
            bool variableNotEditable = conversationRule.AccessRight == null ? dto.isReadOnly() : ("ro").Equals(conversationRule.AccessRight);
            if(variableNotEditable)
            {
                dto.AccessRights = "ro";
            }

            string description = GetLocalizedDescription(locale, deviceParameterExtendedDto);

            string variableName = localize(mIoddDeviceDto, locale, deviceParameterExtendedDto.getDeviceParameter().Parameter);

            // Both are reset at the start of each call. The combobox step and the branches below
            // fill them, and the placeholder survives only if none of them writes value.
            value = "INVALID";
            editField = "";
            string _default = "";
            // Limits start from the range entries recorded for this subindex. containsEnums tells
            // whether enumerated values exist for it, which blocks the datatype's own limits
            // below.
            string minValue = getLowerValue(dto.ParamSubIndex);
            string maxValue = getUpperValue(dto.ParamSubIndex);

            string unitRaw = "";

            bool containsEnums = this.containsEnums(dto.ParamSubIndex);

            // Values entspricht einer vorhandenen Konstante
            deviceParameterExtendedDto.getDeviceParameter().Value = dto.Value;

            // Die Combobox falls vorhanden initialisieren
            ComboboxStringListDto cbxStrList = initComboBox(deviceParameterExtendedDto, locale);

            _ = deviceParameterList[0].getDeviceParameter().DefaultValue;

            // Das Anzeigeformat bestimmen
            string displayFormat = null;
            if(conversationRule != null)
            {
                displayFormat = conversationRule.DisplayFormat;
            }

            double? minValueGradientOffset = null;
            string minValueString = null;

            double? maxValueGradientOffset = null;
            string maxValueString = null;

            // The range text is shown instead of the raw value only when the subindex has
            // enumerations and its entries form a value range according to isValueRange.
            bool showValueRangeInsteadOfRawValue = containsEnums && isValueRange(dto.ParamSubIndex);

            ButtonValueDto buttonNameObject = null;

            // Gradient and offset are parsed with the invariant culture; a missing or unparsable
            // text keeps 1 and 0, so x * gradient + offset leaves x unchanged. Example: gradient
            // "0.5" and offset "-20" turn a raw 100 into 30.
            string gradientAsString = conversationRule.getGradientAsString();
            double gradient = 1;
            if(gradientAsString != null)
            {
                try
                {
                    gradient = Double.Parse(gradientAsString, CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }

            string offsetAsString = conversationRule.getOffsetAsString();
            double offset = 0;
            if(offsetAsString != null)
            {
                try
                {
                    offset = Double.Parse(offsetAsString, CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }

            // UnitCode in UnitText aufschlüsseln
            string unitCode = conversationRule.UnitCode;
            // The unit text is looked up before any branch, so even the early button return
            // carries it.
            unitRaw = mIoddDeviceDto.getUnitText(unitCode);

            bool isStringType = deviceParameterExtendedDto.getDeviceParameter().IsKindOfDatatypeString();

            // For strings the limits describe length, not value. BitLength 32 gives minimum 0 and
            // maximum 32, with the strings "0" and "32". A null BitLength leaves all four limits
            // null, and no gradient or offset is applied.
            if(isStringType)
            {
                // für String Datentypen
                int? bitLength = deviceParameterExtendedDto.getDeviceParameter().BitLength;
                maxValueGradientOffset = bitLength != null ? bitLength.GetValueOrDefault() : null;
                maxValueString = maxValueGradientOffset != null ? maxValueGradientOffset.ToString() : null;
                minValueGradientOffset = maxValueGradientOffset != null ? 0 : null;
                minValueString = minValueGradientOffset != null ? minValueGradientOffset.ToString() : null;
            }
            else
            {
                // für alle anderern für Datentypen
                try
                {
                    // The number of decimals depends on gradient, display format, unit and data
                    // type. It is used to round and format both limits, so they match the scaled
                    // value below.
                    int? decimalsRetVal = IoddParser.getDecimalsForGradientOrDisplayFormat(gradient, displayFormat, unitCode, deviceParameterExtendedDto.getDeviceParameter().DataType);

                    // The datatype's own valid range fills in a missing limit only when no range
                    // entry gave one and no enumeration exists. A datatype that yields no
                    // IDataType or no limit leaves the limit empty.
                    if(string.IsNullOrEmpty(minValue) && !containsEnums)
                    {
                        IDataType dataType = IDataType.GetDataTypeForName(deviceParameterExtendedDto.getDeviceParameter());
                        if(dataType != null)
                        {
                            double? minimum = dataType.GetMinValidValue();
                            if(minimum.HasValue)
                            {
                                minimum = dataType.GetMinValidValue();
                                minValue = minimum.Value.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    if(string.IsNullOrEmpty(maxValue) && !containsEnums)
                    {
                        IDataType dataType = IDataType.GetDataTypeForName(deviceParameterExtendedDto.getDeviceParameter());
                        if(dataType != null)
                        {
                            double? maximum = dataType.GetMaxValidValue();
                            if(maximum.HasValue)
                            {
                                maximum = dataType.GetMaxValidValue();
                                maxValue = maximum.Value.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    // Umrechnung von gradient / offset in der Minvalue und in der Maxvalue
                    if(!string.IsNullOrEmpty(minValue))
                    {
                        double minimum = IoddParser.RoundNumber(Double.Parse(minValue, CultureInfo.InvariantCulture) * gradient + offset, decimalsRetVal);
                        minValueGradientOffset = minimum;
                        minValueString = IoddParser.FormatNumber(minimum, decimalsRetVal, locale);
                    }

                    if(!string.IsNullOrEmpty(maxValue))
                    {
                        double maximum = IoddParser.RoundNumber(Double.Parse(maxValue, CultureInfo.InvariantCulture) * gradient + offset, decimalsRetVal);
                        maxValueGradientOffset = maximum;
                        maxValueString = IoddParser.FormatNumber(maximum, decimalsRetVal, locale);
                    }
                }
                catch
                {
                    // conversion error
                }
            }

            // Gradient-/offset-Bereinigung:
            // * gets already applied at ValueRange-Object via data-ref-item: That's why the next if-section
            // must be "inhibited" by boolean valueFoundInEnum

            if((conversationRule.Gradient != null || conversationRule.Offset != null) && !(valueFoundInEnum && showValueRangeInsteadOfRawValue))
            {
                try
                {
                    // Display formats other than Dec and the fixed-decimal form are special.
                    // Button returns at once with a button entry; any other format is logged, and
                    // processing continues as a plain number.
                    if(displayFormat != null && (!displayFormat.Equals(DISPLAYFORMAT_DEC)) && !isDisplayFormatDecimalFixed(displayFormat))
                    {
                        if((displayFormat).Equals(DISPLAYFORMAT_BUTTON))
                        {
                            // executes a command...
                            buttonNameObject = getButtonName(buttonValue, deviceParameterExtendedDto, locale);
                            // The button entry is built on a parameter made from the extended
                            // entry, not from dto. Its Value is the button index the device model
                            // returns for the rule's menu id, variable id and buttonValue; limits
                            // and default stay null.
                            string buttonIndex = mIoddDeviceDto.getButtonValue(conversationRule.ParentMenuId, conversationRule.VariableId, buttonValue);

                            DeviceParameterDto parameter = new DeviceParameterDto(deviceParameterExtendedDto.getDeviceParameter());
                            parameter.Value = buttonIndex;
                            return new DeviceParameterEditEntryDto(parameter, variableName, buttonNameObject.name, unitRaw, showValueRangeInsteadOfRawValue, variableNotEditable, conversationRule, buttonNameObject.diplayFormat, description, null, null, null, null, null, false);
                        }

                        LoggerExtensions.LogWarning(_logger,"Display format was defined, but isn't 'Dec' or 'Button' but '" + displayFormat + "'");
                    }

                    // For strings the throw jumps straight to the outer catch, which copies the
                    // raw Value and DefaultValue unscaled. A null Value is set to "" first, so the
                    // entry shows empty text.
                    if(isStringType)
                    {
                        if(dto.Value == null)
                        {
                            dto.Value = string.Empty;
                        }

                        throw new ArgumentOutOfRangeException();
                    }

                    try
                    {
                        int? decimals = IoddParser.getDecimalsForGradientOrDisplayFormat(gradient, displayFormat, unitCode, deviceParameterExtendedDto.getDeviceParameter().DataType);

                        try
                        {
                            // Example: Value "250", gradient 0.1, offset 0 and one decimal give
                            // 25.0, formatted for the locale. When the value was found in the
                            // enumeration, the scaled number is discarded and value and editField
                            // keep the combobox text and key.
                            double minimum = Double.Parse(dto.Value, CultureInfo.InvariantCulture) * gradient + offset;
                            if(!valueFoundInEnum)
                            {
                                minimum = IoddParser.RoundNumber(minimum, decimals);
                                this.value = IoddParser.FormatNumber(minimum, decimals, locale);
                                this.editField = this.value;
                            }
                        }
                        catch
                        {
                            // A value that does not parse as a number is shown and edited as it
                            // stands, with "" for null.
                            this.value = dto.Value ?? "";
                            this.editField = dto.Value ?? "";
                        }

                        // For Edit default Value!
                        try
                        {
                            // The default comes from the copy, or from the extended entry when the
                            // copy has none, and is scaled and rounded like the value. If that
                            // fails, the copy's raw default is kept, which may be null.
                            _default = IoddParser.FormatNumber(IoddParser.RoundNumber(Double.Parse(dto.DefaultValue ?? deviceParameterExtendedDto.getDeviceParameter().DefaultValue, CultureInfo.InvariantCulture) * gradient + offset, decimals), decimals, locale);
                        }
                        catch
                        {
                            _default = dto.DefaultValue;
                        }
                    }
                    catch
                    {
                        // Reached when the decimals lookup itself fails: the raw value is used,
                        // and the raw default only when a value exists.
                        if(dto.Value == null)
                        {
                            this.value = "";
                            this.editField = "";
                        }
                        else
                        {
                            this.value = dto.Value;
                            this.editField = dto.Value;
                            _default = dto.DefaultValue;
                        }
                    }

                    if(unitCode != null)
                    {
                        // redundant, war schon da!
                        unitRaw = mIoddDeviceDto.getUnitText(unitCode);
                    }
                }
                catch(Exception e)
                {
                    this.value = dto.Value;
                    this.editField = dto.Value;
                    _default = dto.DefaultValue;
                }
            }
            else
            {
                // Boolean values are matched case-insensitively to the "0"/"1" keys before
                // selection, for example "True" selects "1". Other values, and other types, select
                // by their raw text.
                if(valueFoundInEnum && cbxStrList != null)
                {
                    if("BooleanT".Equals(dto.DataType))
                    {
                        if(dto.Value != null && (dto.Value).ToLower(CultureInfo.InvariantCulture).Equals("false"))
                        {
                            cbxStrList.select("0");
                        }
                        else if(dto.Value != null && (dto.Value).ToLower(CultureInfo.InvariantCulture).Equals("true"))
                        {
                            cbxStrList.select("1");
                        }
                        else
                        {
                            cbxStrList.select(dto.Value);
                        }
                    }
                    else
                    {
                        cbxStrList.select(dto.Value);
                    }

                    // A selected entry shows its key in range mode and its text otherwise. With
                    // nothing selected the raw value is shown. editField is always set to the raw
                    // value in this branch, replacing any key that processComboBoxElements wrote.
                    if(cbxStrList.getSelectedEntry() != null)
                    {
                        if(showValueRangeInsteadOfRawValue)
                        {
                            this.value = cbxStrList.getSelectedEntry().Key;
                        }
                        else
                        {
                            this.value = cbxStrList.getSelectedEntry().Value;
                        }
                    }
                    else
                    {
                        this.value = dto.Value;
                    }
                }
                else
                {
                    this.value = dto.Value;
                }
                this.editField = dto.Value;
                try
                {
                    // The default is looked up in the combobox the same way. A missing entry or a
                    // null default ends in the catch, and the raw default is used.
                    if(showValueRangeInsteadOfRawValue)
                    {
                        _default = cbxStrList.getEntry(dto.DefaultValue).Key;
                    }
                    else
                    {
                        _default = cbxStrList.getEntry(dto.DefaultValue).Value;
                    }
                }
                catch
                {
                    _default = dto.DefaultValue;
                }
            }

            DeviceParameterEditEntryDto deviceParameterEditEntryDto = null;

            // When a button value is given and a name is found, the name replaces the value text,
            // and buttonValue takes the place that _default takes below. The array suffix and the
            // replacement text are skipped on that path.
            if(buttonValue != null)
            {
                buttonNameObject = getButtonName(buttonValue, deviceParameterExtendedDto, locale);
            }

            if(buttonNameObject != null)
            {
                deviceParameterEditEntryDto = new DeviceParameterEditEntryDto(dto, variableName, buttonNameObject.name, unitRaw, showValueRangeInsteadOfRawValue, variableNotEditable, conversationRule, buttonNameObject.diplayFormat, description, minValueGradientOffset, maxValueGradientOffset, minValueString, maxValueString, buttonValue, false);
            }
            else
            {
                // Array elements get their subindex appended to the name, for example a variable
                // name "Level" with subindex 3 becomes "Level [3]".
                if(deviceParameterExtendedDto.getDeviceParameter().PartOfArray)
                {
                    if(deviceParameterExtendedDto.getDeviceParameter().ParamSubIndex != null)
                    {
                        variableName = variableName + " [" + deviceParameterExtendedDto.getDeviceParameter().ParamSubIndex + "]";
                    }
                }

                // Replacement text from value ranges is used only when the value did not match an
                // enumeration and MayReplaceValueText allows it. It changes editField and the
                // default, not value, and an empty lookup keeps the earlier text.
                if((!valueFoundInEnum && MayReplaceValueText(dto)))
                {
                    string valueText = GetReplacementTextLocalizedForValueRange(dto.Value, dto.ParamSubIndex, mIoddDeviceDto, locale);
                    if(!String.IsNullOrEmpty(valueText))
                    {
                        editField = valueText;
                    }

                    string _defaultText = GetReplacementTextLocalizedForValueRange(dto.DefaultValue, dto.ParamSubIndex, mIoddDeviceDto, locale);
                    if(!String.IsNullOrEmpty(_defaultText))
                    {
                        _default = _defaultText;
                    }
                }

                deviceParameterEditEntryDto = new DeviceParameterEditEntryDto(dto, variableName, value, unitRaw, showValueRangeInsteadOfRawValue, variableNotEditable, conversationRule, displayFormat, description, minValueGradientOffset, maxValueGradientOffset, minValueString, maxValueString, _default, false);
            }

            // initComboBox always returns a list object, so every entry built in this method
            // carries a combo list, which can be empty.
            if(cbxStrList != null)
            {
                deviceParameterEditEntryDto.Combo = cbxStrList;
            }

            return deviceParameterEditEntryDto;
        }
        /// <summary>
        /// Dotted names come from record items, because processItem appends "." and the item's
        /// textId. For those the last part of the name is localized. Plain variables use the
        /// variable's descriptionId instead. A null Parameter would fail at Contains.
        /// </summary>
        private string GetLocalizedDescription(string locale, DeviceParameterExtendedDto deviceParameterExtendedDto)
        {
            string description = null;
            if(deviceParameterExtendedDto.getDeviceParameter().Parameter.Contains("."))
            {
                description = localizeLastElement(mIoddDeviceDto, locale, deviceParameterExtendedDto.getDeviceParameter().Parameter);
            }
            else
            {
                description = localize(mIoddDeviceDto, locale, descriptionId);
            }
            return description;
        }

        private DeviceParameterExtendedDto GetExtendedDto(DeviceParameterDto pDeviceParameterDto)
        {
            // Candidates must match DataId and ParamIndex. With a requested subindex, only an
            // equal subindex is accepted. With no subindex but a default value, an equal default
            // wins, and otherwise the first candidate is kept as a fallback. With neither, the
            // first candidate wins. Example: two candidates with defaults "0" and "1": a request
            // for "1" returns the second, a request for "5" returns the first.
            DeviceParameterExtendedDto deviceParameterExtendedDto = null;

            foreach(DeviceParameterExtendedDto e in deviceParameterList)
            {
                if(e.getDeviceParameter().DataId.Equals(pDeviceParameterDto.DataId) && e.getDeviceParameter().ParamIndex == pDeviceParameterDto.ParamIndex)
                {
                    if(pDeviceParameterDto.ParamSubIndex != null)
                    {
                        if(e.getDeviceParameter().ParamSubIndex != null && e.getDeviceParameter().ParamSubIndex == pDeviceParameterDto.ParamSubIndex)
                        {
                            deviceParameterExtendedDto = e;
                            break;
                        }
                        // A candidate with a different subindex is skipped without becoming a
                        // fallback, so a requested subindex that no entry has yields null.
                        continue;
                    }
                    else if(pDeviceParameterDto.DefaultValue != null)
                    {
                        if(e.getDeviceParameter().DefaultValue != null && e.getDeviceParameter().DefaultValue.Equals(pDeviceParameterDto.DefaultValue))
                        {
                            deviceParameterExtendedDto = e;
                            break;
                        }
                    }
                    else
                    {
                        deviceParameterExtendedDto = e;
                        break;
                    }

                    if(deviceParameterExtendedDto == null)
                    {
                        deviceParameterExtendedDto = e;
                    }
                }
            }

            return deviceParameterExtendedDto;
        }


        public string getSystemValueButtonName(string buttonValue)
        {
            // Scans only single values, skipping ranges, for exact text equality; the first match
            // wins and no match gives "". getSystemValueButtonObject calls this on the
            // SystemCommand variable.
            foreach(SingleValueDto svd in listSingleValue)
            {
                if(svd.valueType == SingleValueDto.ValueType.Value && svd.value.Equals(buttonValue))
                {
                    return svd.name;
                }
            }
            return "";
        }

        public ButtonValueDto getSystemValueButtonObject(string buttonValue, Object obj, string locale)
        {
            // Builds a button description only when the reference's value equals buttonValue; in
            // every other case null is returned.
            ButtonValueDto buttonDto = null;
            // the button name of a StdSingleValueRef comes from the STD_D_SystemCommand datatype
            if(obj is IoddObjects_1_0_1.StdSingleValueRefT)
            {
                if(((StdSingleValueRefT)obj).value.Equals(buttonValue))
                {
                    // The STD_D_SystemCommand datatype supplies the button name when the device
                    // model has it. Without it, the name comes from the single values of the
                    // SystemCommand variable. In both cases the text id is then localized.
                    DatatypeDto_1_0_1 iddObject = mIoddDeviceDto.getDatatypePerId("STD_D_SystemCommand");
                    if(iddObject == null)
                    {
                        // without that datatype, the name comes from the single values of the SystemCommand variable
                        string buttonName = mIoddDeviceDto.getVariablePerId(PARAMETER_ID_SYSTEMCOMMAND).getSystemValueButtonName(buttonValue);
                        buttonDto = new ButtonValueDto();
                        buttonDto.buttonValue = buttonValue;
                        buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                        buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, buttonName);
                        return buttonDto;
                    }
                    else
                    {
                        buttonDto = new ButtonValueDto();
                        buttonDto.buttonValue = buttonValue;
                        buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                        buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, iddObject.getButtonName(buttonValue));
                        return buttonDto;
                    }
                }
            }
            else if(obj is StdDataItemRefTSingleValue)
            {
                var stdSingleCommandValueRefT = (StdDataItemRefTSingleValue)obj;
                if(stdSingleCommandValueRefT.value.Equals(buttonValue))
                {
                    buttonDto = new ButtonValueDto();
                    buttonDto.buttonValue = buttonValue;
                    buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                    // The name starts as the raw button value, so a reference without a Name still
                    // gets a label. A named reference stores its textId and the localized text.
                    buttonDto.name = buttonValue;
                    if(stdSingleCommandValueRefT.Name != null)
                    {
                        buttonDto.textId = stdSingleCommandValueRefT.Name.textId;
                        buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, stdSingleCommandValueRefT.Name.textId);
                    }
                    return buttonDto;
                }
            }
            else if(obj is StdValueRangeRefT)
            {
            }
            else
            {
                // Unknown object types are logged and give null; a StdValueRangeRefT also gives
                // null, but without a warning.
                LoggerExtensions.LogWarning(_logger, "SystemVariable unknown data type: " + obj);
            }

            return buttonDto;
        }

        private ComboboxStringListDto initComboBox(DeviceParameterExtendedDto pDeviceParameterExtendedDto, string pLocale)
        {
            // Builds a new, empty list on every call and fills it from the enumerated values of
            // the entry's datatype. For integer, float and boolean types, valueFoundInEnum is set
            // to whether the current value matched one of them.
            Object ioddObject = pDeviceParameterExtendedDto.getIoddFileObject();
            ComboboxStringListDto cbxStrList = new ComboboxStringListDto();
            if(ioddObject is IoddObjects_1_0_1.UIntegerT)
            {
                IoddObjects_1_0_1.UIntegerT datatype = (IoddObjects_1_0_1.UIntegerT)ioddObject;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, cbxStrList, datatype.Items, pLocale);
            }
            else if(ioddObject is IoddObjects_1_0_1.IntegerT)
            {
                IoddObjects_1_0_1.IntegerT datatype = (IoddObjects_1_0_1.IntegerT)ioddObject;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, cbxStrList, datatype.Items, pLocale);
            }
            else if(ioddObject is Float32T)
            {
                Float32T datatype = (Float32T)ioddObject;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, cbxStrList, datatype.Items, pLocale);
            }
            else if(ioddObject is Float32ValueRangeT)
            {
            }
            else if(ioddObject is BooleanT)
            {
                BooleanT datatype = (BooleanT)ioddObject;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, cbxStrList, datatype.SingleValue, pLocale);
            }
            else if(ioddObject is IoddObjects_1_0_1.StringT)
            {
            }
            else if(ioddObject is OctetStringT)
            {
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.UIntegerT)
            {
                IoddStandardObjects_1_0_1.UIntegerT datatype = (IoddStandardObjects_1_0_1.UIntegerT)ioddObject;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, cbxStrList, datatype.Items, pLocale);
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.IntegerT)
            {
                IoddStandardObjects_1_0_1.IntegerT datatype = (IoddStandardObjects_1_0_1.IntegerT)ioddObject;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, cbxStrList, datatype.Items, pLocale);
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.BooleanT)
            {
                IoddStandardObjects_1_0_1.BooleanT datatype = (IoddStandardObjects_1_0_1.BooleanT)ioddObject;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, cbxStrList, datatype.SingleValue, pLocale);
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.StringT)
            {
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.Float32T)
            {
                IoddStandardObjects_1_0_1.Float32T datatype = (IoddStandardObjects_1_0_1.Float32T)ioddObject;
                valueFoundInEnum = processComboBoxElements(pDeviceParameterExtendedDto.getDeviceParameter().Value, cbxStrList, datatype.Items, pLocale);
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.OctetStringT)
            {
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.SingleValueT)
            {
            }
            else if(ioddObject is StdSingleValueRefT)
            {
            }
            else if(ioddObject is StdDataItemRefTSingleValue)
            {
            }
            else
            {
                // Any other type, such as RecordT, ArrayT or a DatatypeRefT that processItem has
                // not resolved, is logged and returns an empty list.
                LoggerExtensions.LogWarning(_logger, "initComboBox 1.0.1 data type unknown: " + ioddObject);
            }
            return cbxStrList;
        }

        private bool processComboBoxElements(string pBeanvalue, ComboboxStringListDto pComboxBox, Object[] pValueArray, string pLocale)
        {
            // Without values the combobox stays empty and nothing counts as found.
            if(pValueArray == null)
            {
                return false;
            }

            foreach(object value in pValueArray)
            {
                // Indices equals value!!
                string key = null;
                // Each value gives its own value as key and its Name textId as text, or the value
                // again when it has no name. Range items set no key and so add no entry.
                string text = null;

                if(value is UIntegerValueT)
                {
                    UIntegerValueT var = (UIntegerValueT)value;
                    key = var.value.ToString();
                    text = null;
                    if(var.Name != null)
                    {
                        text = var.Name.textId;
                    }
                    else
                    {
                        text = var.value.ToString();
                    }
                }
                else if(value is UIntegerValueRangeT)
                {
                    _ = (UIntegerValueRangeT)value;
                }
                else if(value is IntegerValueT)
                {
                    IntegerValueT var = (IntegerValueT)value;
                    key = var.value.ToString();
                    text = null;
                    if(var.Name != null)
                    {
                        text = var.Name.textId;
                    }
                    else
                    {
                        text = var.value.ToString();
                    }
                }
                else if(value is IntegerValueRangeT)
                {
                    _ = (IntegerValueRangeT)value;
                }
                else if(value is BooleanValueT)
                {
                    BooleanValueT var = (BooleanValueT)value;
                    key = (var.value.ToString()).ToLower(CultureInfo.InvariantCulture);
                    text = null;
                    if(var.Name != null)
                    {
                        text = var.Name.textId;
                    }
                    else
                    {
                        text = var.value.ToString();
                    }

                    // The bean value and the keys use two boolean spellings, and whichever side is
                    // numeric is kept. Example: key "true" with bean value "1" turns the key into
                    // "1"; a key "0" with bean value "true" turns the bean value into "1". Only
                    // exact lowercase "true" and "false" and the digits count. A rewritten bean
                    // value carries over to later items and to the final match.
                    if(isBooleanNumber(key) && isBooleanText(pBeanvalue))
                    {
                        if(("true").Equals(pBeanvalue))
                        {
                            pBeanvalue = "1";
                        }
                        else if(("false").Equals(pBeanvalue))
                        {
                            pBeanvalue = "0";
                        }
                    }
                    else
                        if(isBooleanText(key) && isBooleanNumber(pBeanvalue))
                    {
                        if(("true").Equals(key))
                        {
                            key = "1";
                        }
                        else if(("false").Equals(key))
                        {
                            key = "0";
                        }
                    }
                }
                else if(value is IoddStandardObjects_1_0_1.UIntegerValueT)
                {
                    IoddStandardObjects_1_0_1.UIntegerValueT var = (IoddStandardObjects_1_0_1.UIntegerValueT)value;
                    key = var.value.ToString();
                    text = null;
                    if(var.Name != null)
                    {
                        text = var.Name.textId;
                    }
                    else
                    {
                        text = var.value.ToString();
                    }
                }
                else if(value is IoddStandardObjects_1_0_1.UIntegerValueRangeT)
                {
                    _ = (IoddStandardObjects_1_0_1.UIntegerValueRangeT)value;
                }
                else if(value is IoddStandardObjects_1_0_1.IntegerValueT)
                {
                    IoddStandardObjects_1_0_1.IntegerValueT var = (IoddStandardObjects_1_0_1.IntegerValueT)value;
                    key = var.value.ToString();
                    text = null;
                    if(var.Name != null)
                    {
                        text = var.Name.textId;
                    }
                    else
                    {
                        text = var.value.ToString();
                    }
                }
                else if(value is IoddStandardObjects_1_0_1.IntegerValueRangeT)
                {
                    _ = (IoddStandardObjects_1_0_1.IntegerValueRangeT)value;
                }
                else if(value is IoddStandardObjects_1_0_1.BooleanValueT)
                {
                    IoddStandardObjects_1_0_1.BooleanValueT var = (IoddStandardObjects_1_0_1.BooleanValueT)value;
                    key = (var.value.ToString()).ToLower(CultureInfo.InvariantCulture);
                    text = null;
                    if(var.Name != null)
                    {
                        text = var.Name.textId;
                    }
                    else
                    {
                        text = var.value.ToString();
                    }

                    if(isBooleanNumber(key) && isBooleanText(pBeanvalue))
                    {
                        if(("true").Equals(pBeanvalue))
                        {
                            pBeanvalue = "1";
                        }
                        else if(("false").Equals(pBeanvalue))
                        {
                            pBeanvalue = "0";
                        }
                    }
                    else
                        if(isBooleanText(key) && isBooleanNumber(pBeanvalue))
                    {
                        if(("true").Equals(key))
                        {
                            key = "1";
                        }
                        else if(("false").Equals(key))
                        {
                            key = "0";
                        }
                    }
                }
                else
                {
                    LoggerExtensions.LogWarning(_logger, "processComboBoxElements 1.0.1 value type unknown: " + value);
                }

                // Every item's text is passed through localization with the locale before it is
                // added, including items that set no key.
                text = mIoddDeviceDto.getLocalizedText(pLocale, text);

                if(key != null)
                {
                    pComboxBox.add(key, text);
                }
            }

            // A null value leaves the list filled but nothing selected.
            if(pBeanvalue == null)
            {
                return false;
            }

            // Solving the problem that pBeanvalue is "1" or "0" and the ComboBox contains "true" and "false"
            foreach(ComboboxStringEntryDto item in pComboxBox.ComboboxStringEntryList)
            {
                if(pBeanvalue.Equals(item.Key))
                {
                    this.value = item.Value;
                    editField = item.Key;
                    item.Selected = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Methode initialisiert die Namen der Buttons falls vorhanden
        /// </summary>
        private ButtonValueDto getButtonName(string buttonValue, DeviceParameterExtendedDto pDeviceParameterExtendedDto, string locale)
        {
            // Picks the value array of the entry's datatype and lets the two-argument overload
            // find a named value. A DatatypeRefT gets its name from the referenced datatype in the
            // device model. The standard references produce no button.
            object ioddObject = pDeviceParameterExtendedDto.getIoddFileObject();

            ButtonValueDto buttonDto = null;

            if(ioddObject is IoddObjects_1_0_1.UIntegerT)
            {
                IoddObjects_1_0_1.UIntegerT datatype = (IoddObjects_1_0_1.UIntegerT)ioddObject;
                buttonDto = getButtonName(buttonValue, datatype.Items);
            }
            else if(ioddObject is IoddObjects_1_0_1.IntegerT)
            {
                IoddObjects_1_0_1.IntegerT datatype = (IoddObjects_1_0_1.IntegerT)ioddObject;
                buttonDto = getButtonName(buttonValue, datatype.Items);
            }
            else if(ioddObject is IoddObjects_1_0_1.BooleanT)
            {
                IoddObjects_1_0_1.BooleanT datatype = (IoddObjects_1_0_1.BooleanT)ioddObject;
                buttonDto = getButtonName(buttonValue, datatype.SingleValue);
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.UIntegerT)
            {
                IoddStandardObjects_1_0_1.UIntegerT datatype = (IoddStandardObjects_1_0_1.UIntegerT)ioddObject;
                buttonDto = getButtonName(buttonValue, datatype.Items);
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.IntegerT)
            {
                IoddStandardObjects_1_0_1.IntegerT datatype = (IoddStandardObjects_1_0_1.IntegerT)ioddObject;
                buttonDto = getButtonName(buttonValue, datatype.Items);
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.BooleanT)
            {
                IoddStandardObjects_1_0_1.BooleanT datatype = (IoddStandardObjects_1_0_1.BooleanT)ioddObject;
                buttonDto = getButtonName(buttonValue, datatype.SingleValue);
            }
            else if(ioddObject is StdSingleValueRefT)
            {
            }
            else if(ioddObject is StdDataItemRefTSingleValue)
            {
            }
            else if(ioddObject is IoddStandardObjects_1_0_1.DatatypeRefT)
            {
                string datatypeId = ((IoddStandardObjects_1_0_1.DatatypeRefT)ioddObject).datatypeId;
                DatatypeDto_1_0_1 offlineDatatypeDto = mIoddDeviceDto.getDatatypePerId(datatypeId);
                buttonDto = new ButtonValueDto();
                buttonDto.name = offlineDatatypeDto.getButtonName(buttonValue);
            }
            else
            {
                LoggerExtensions.LogWarning(_logger, "getButtonName 1.0.1 data type unknown: " + ioddObject);
            }

            if(buttonDto != null)
            {
                // The found name, a text id or the raw value, is localized. A null result falls
                // back to the raw button value, and a missing display format becomes the button
                // format.
                buttonDto.name = mIoddDeviceDto.getLocalizedText(locale, buttonDto.name);

                if(buttonDto.name == null)
                {
                    buttonDto.name = buttonValue;
                }

                if(buttonDto.diplayFormat == null)
                {
                    buttonDto.diplayFormat = DISPLAYFORMAT_BUTTON;
                }
            }

            return buttonDto;
        }

        private ButtonValueDto getButtonName(string buttonValue, Object[] pValueArray)
        {
            // Returns null for a null button value or no values. Otherwise the name defaults to
            // the button value, and the first named value whose text equals it supplies its textId
            // and data type. Unnamed values are skipped.
            if(buttonValue == null)
            {
                return null;
            }
            if(pValueArray == null)
            {
                return null;
            }

            ButtonValueDto buttonDto = new ButtonValueDto();
            buttonDto.diplayFormat = null;
            buttonDto.name = buttonValue;

            foreach(object value in pValueArray)
            {
                if(value is UIntegerValueT)
                {
                    UIntegerValueT var = (UIntegerValueT)value;
                    if(var.Name != null)
                    {
                        if(buttonValue.Equals(var.value.ToString()))
                        {
                            buttonDto.name = var.Name.textId;
                            buttonDto.dataType = "UIntegerT";
                            break;
                        }
                    }
                }
                else if(value is IntegerValueT)
                {
                    IntegerValueT var = (IntegerValueT)value;
                    if(var.Name != null)
                    {
                        if(buttonValue.Equals(var.value.ToString()))
                        {
                            buttonDto.name = var.Name.textId;
                            buttonDto.dataType = "IntegerT";
                            break;
                        }
                    }
                }
                else if(value is BooleanValueT)
                {
                    BooleanValueT var = (BooleanValueT)value;
                    if(var.Name != null)
                    {
                        // Booleans match regardless of case, so "true" matches a value printed as
                        // "True". Integers need exact text, so "05" does not match 5.
                        if(buttonValue.Equals(var.value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            buttonDto.name = var.Name.textId;
                            buttonDto.dataType = "BooleanT";
                            break;
                        }
                    }
                }
                else if(value is IoddStandardObjects_1_0_1.UIntegerValueT)
                {
                    IoddStandardObjects_1_0_1.UIntegerValueT var = (IoddStandardObjects_1_0_1.UIntegerValueT)value;
                    if(var.Name != null)
                    {
                        if(buttonValue.Equals(var.value.ToString()))
                        {
                            buttonDto.name = var.Name.textId;
                            buttonDto.dataType = "UIntegerT";
                            break;
                        }
                    }
                }
                else if(value is IoddStandardObjects_1_0_1.IntegerValueT)
                {
                    IoddStandardObjects_1_0_1.IntegerValueT var = (IoddStandardObjects_1_0_1.IntegerValueT)value;
                    if(var.Name != null)
                    {
                        if(buttonValue.Equals(var.value.ToString()))
                        {
                            buttonDto.name = var.Name.textId;
                            buttonDto.dataType = "IntegerT";
                            break;
                        }
                    }
                }
                else if(value is IoddStandardObjects_1_0_1.BooleanValueT)
                {
                    IoddStandardObjects_1_0_1.BooleanValueT var = (IoddStandardObjects_1_0_1.BooleanValueT)value;
                    if(var.Name != null)
                    {
                        if(buttonValue.Equals((var.value.ToString()), StringComparison.InvariantCultureIgnoreCase))
                        {
                            buttonDto.name = var.Name.textId;
                            buttonDto.dataType = "BooleanT";
                            break;
                        }
                    }
                }
            }

            return buttonDto;
        }

        private bool isBooleanNumber(string value)
        {
            // Exact text only: "0" and "1" qualify, "01" and " 1" do not.
            return ("0").Equals(value) || ("1").Equals(value);
        }

        private bool isBooleanText(string value)
        {
            // Lowercase only: "True" and "FALSE" do not qualify, which is why
            // processComboBoxElements lowercases boolean keys first.
            return ("true").Equals(value) || ("false").Equals(value);
        }

        /// <summary>
        /// true for a DisplayFormat "Dec." followed by the number of fixed decimals, which is not only a number
        /// </summary>
        private bool isDisplayFormatDecimalFixed(string displayFormat)
        {
            if(displayFormat == null)
            {
                return false;
            }
            // A case-sensitive prefix match against DISPLAYFORMAT_DECIMAL_FIXED. getEditEntry
            // treats such formats like the plain decimal format and does not log a warning for
            // them.
            return displayFormat.StartsWith(DISPLAYFORMAT_DECIMAL_FIXED);
        }

        /// <summary>
        /// whether a RecordT or ArrayT allows access by subindex
        /// </summary>
        protected bool subindexAccessSupported(Object pIoddFileObject)
        {
            // Reads the flag from the record and array types of both model families. Any other
            // object, including a DatatypeRefT that has not been resolved, gives false.
            if(pIoddFileObject is IoddObjects_1_0_1.RecordT)
            {
                return ((RecordT)pIoddFileObject).subindexAccessSupported;
            }
            if(pIoddFileObject is IoddStandardObjects_1_0_1.RecordT)
            {
                return ((IoddStandardObjects_1_0_1.RecordT)pIoddFileObject).subindexAccessSupported;
            }
            if(pIoddFileObject is IoddObjects_1_0_1.ArrayT)
            {
                return ((ArrayT)pIoddFileObject).subindexAccessSupported;
            }
            if(pIoddFileObject is IoddStandardObjects_1_0_1.ArrayT)
            {
                return ((IoddStandardObjects_1_0_1.ArrayT)pIoddFileObject).subindexAccessSupported;
            }
            return false;
        }
    }
}
