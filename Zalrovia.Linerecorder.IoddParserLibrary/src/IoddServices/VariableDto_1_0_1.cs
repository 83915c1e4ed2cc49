/*
 * Builds the flattened parameter list for one IODD 1.0.1 variable from one of three sources: a
 * device VariableT, an AbstractVariableT, or a standard variable with its reference. Each
 * constructor stores its source and calls loadDeviceParameter, which picks a branch by the
 * non-null field. That branch builds a root parameter, expands it with the inherited processItem,
 * and adds either the root alone or its sub-entries to deviceParameterList. Record-item defaults
 * then overwrite the default of the entry with the matching subindex. getDeviceParameter unwraps
 * the list; isSubindexAccessSupported inspects the item of whichever source is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_0_1;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    internal class VariableDto_1_0_1 : AbstractVariableDto_1_0_1, VariableInterface
    {
        /// <summary>
        /// Starts true and becomes false when expansion yields no sub-entries and the root
        /// parameter is listed on its own.
        /// </summary>
        public bool singleValues = true;
        private VariableT mVariable;
        /// <summary>
        /// Each constructor sets exactly one of these three sources, and loadDeviceParameter tests
        /// them in this order.
        /// </summary>
        private AbstractVariableT mAbstractVariable;
        private IODDStandardVariableT mStandardVariable;
        private StdVariableRefT mRefVariable;

        public VariableDto_1_0_1(IoddDeviceDto_1_0_1 pIoddDeviceDto, VariableT pVariable)
        {
            if (pVariable == null)
            {
                throw new Exception("null Value not allowed.");
            }

            mVariable = pVariable;
            mIoddDeviceDto = pIoddDeviceDto;
            loadDeviceParameter();
        }

        public VariableDto_1_0_1(IoddDeviceDto_1_0_1 pIoddDeviceDto, AbstractVariableT pVariable)
        {
            if (pVariable == null)
            {
                throw new Exception("null Value not allowed.");
            }

            mAbstractVariable = pVariable;
            mIoddDeviceDto = pIoddDeviceDto;
            loadDeviceParameter();
        }

        /// <summary>
        /// Only the standard variable is null-checked; loadDeviceParameter dereferences
        /// pRefVariable unconditionally, so it must not be null either.
        /// </summary>
        public VariableDto_1_0_1(IoddDeviceDto_1_0_1 pIoddDeviceDto, IODDStandardVariableT pVariable, StdVariableRefT pRefVariable)
        {
            if (pVariable == null)
            {
                throw new Exception("null Value not allowed.");
            }

            mStandardVariable = pVariable;
            mRefVariable = pRefVariable;
            mIoddDeviceDto = pIoddDeviceDto;
            loadDeviceParameter();
        }

        public void loadDeviceParameter()
        {
            // This is the var of a VariableT
            if (mVariable != null)
            {
                if (mVariable.Name != null)
                {
                    // Without a Description element the name id doubles as the description id;
                    // without either, both stay as they were.
                    this.nameId = mVariable.Name.textId;
                }
                if (mVariable.Description != null)
                {
                    this.descriptionId = mVariable.Description.textId;
                } else if (mVariable.Name != null)
                {
                    this.descriptionId = mVariable.Name.textId;
                }
                String variableId = mVariable.id;
                String defaultValue = mVariable.defaultValue;
                String access = mVariable.accessRights.ToString();
                ushort lIndex = mVariable.index;
                String lUnits = null;
                if (mVariable.Name != null)
                {
                    lUnits = mVariable.Name.textId;
                }
                // The root carries a null subindex and the type string "UIntegerT", with the
                // variable's defaultValue passed twice.
                DeviceParameterExtendedDto rootParameter = new DeviceParameterExtendedDto(
                    new DeviceParameterDto(mVariable.id, nameId, defaultValue, "UIntegerT",
                        null, null, lIndex, null, mVariable.accessRights.ToString(), "0", defaultValue),
                        mVariable.Item);
                List<DeviceParameterExtendedDto> subParamList = new List<DeviceParameterExtendedDto>();
                processItem(subParamList, rootParameter);
                // The root is listed only when expansion produced nothing; otherwise only the
                // sub-entries appear, so the list never holds both.
                if (subParamList.Count == 0)
                {
                    singleValues = false;
                    deviceParameterList.Add(rootParameter);
                }
                deviceParameterList.AddRange(subParamList);
                // Qualified because both imported object namespaces define a RecordItemInfoT.
                Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1.RecordItemInfoT[] lRecordItemInfoT = mVariable.RecordItemInfo;
                if (lRecordItemInfoT != null)
                {
                    foreach (Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1.RecordItemInfoT lRecordItem in lRecordItemInfoT)
                    {
                        // Only the first entry with an equal subindex is updated for each record
                        // item; a later record item with the same subindex overwrites the earlier
                        // one.
                        foreach (DeviceParameterExtendedDto lDeviceParameterDto in deviceParameterList)
                        {
                            if (lRecordItem.subindex == lDeviceParameterDto.getDeviceParameter().ParamSubIndex)
                            {
                                // Case-insensitive booleans become digits: "TRUE" gives "1",
                                // "False" gives "0", and "5" is copied as "5". A null defaultValue
                                // fails both tests and sets the default to null.
                                if ("true".Equals(lRecordItem.defaultValue?.ToLower(CultureInfo.InvariantCulture)))
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = "1";
                                    break;
                                } else if ("false".Equals(lRecordItem.defaultValue?.ToLower(CultureInfo.InvariantCulture)))
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = "0";
                                    break;
                                } else
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = lRecordItem.defaultValue;
                                    break;
                                }
                            }
                        }
                    }
                }
            } else if (mAbstractVariable != null)
            {
                if (mAbstractVariable.Name != null)
                {
                    this.nameId = mAbstractVariable.Name.textId;
                }
                if (mAbstractVariable.Description != null)
                {
                    this.descriptionId = mAbstractVariable.Description.textId;
                } else if (mAbstractVariable.Name != null)
                {
                    this.descriptionId = mAbstractVariable.Name.textId;
                }

                String variableId = mAbstractVariable.id;
                String defaultValue = mAbstractVariable.defaultValue;
                String access = mAbstractVariable.accessRights.ToString();
                // An abstract variable gets the fixed index 1 and no subindex or bit length,
                // unlike the device branch, which reads mVariable.index.
                ushort lIndex = 1;   // Static 1
                int? singleValueIndex = null;
                int? bitLength = null;
                DeviceParameterExtendedDto rootParameter = new DeviceParameterExtendedDto(
                    new DeviceParameterDto(mAbstractVariable.id, nameId, defaultValue,
                        "UIntegerT", singleValueIndex, bitLength, lIndex, null, mAbstractVariable.accessRights.ToString(), "0", defaultValue),
                        mAbstractVariable.Item);
                List<DeviceParameterExtendedDto> subParamList = new List<DeviceParameterExtendedDto>();
                processItem(subParamList, rootParameter);
                if (subParamList.Count == 0)
                {
                    singleValues = false;
                    deviceParameterList.Add(rootParameter);
                }
                deviceParameterList.AddRange(subParamList);
                Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1.RecordItemInfoT[] lRecordItemInfoT = mAbstractVariable.RecordItemInfo;
                if (lRecordItemInfoT != null)
                {
                    foreach (Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1.RecordItemInfoT lRecordItem in lRecordItemInfoT)
                    {
                        foreach (DeviceParameterExtendedDto lDeviceParameterDto in deviceParameterList)
                        {
                            if (lRecordItem.subindex == lDeviceParameterDto.getDeviceParameter().ParamSubIndex)
                            {
                                if ("true".Equals(lRecordItem.defaultValue?.ToLower(CultureInfo.InvariantCulture)))
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = "1";
                                    break;
                                } else if ("false".Equals(lRecordItem.defaultValue?.ToLower(CultureInfo.InvariantCulture)))
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = "0";
                                    break;
                                } else
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = lRecordItem.defaultValue;
                                    break;
                                }
                            }
                        }
                    }
                }
            } else if (mStandardVariable != null)
            {
                if (mStandardVariable.Name != null)
                {
                    this.nameId = mStandardVariable.Name.textId;
                }
                if (mStandardVariable.Description != null)
                {
                    this.descriptionId = mStandardVariable.Description.textId;
                } else if (mStandardVariable.Name != null)
                {
                    this.descriptionId = mStandardVariable.Name.textId;
                }
                String variableId = mStandardVariable.id;
                String defaultValue = null;
                // Blank or whitespace-only reference defaults such as "  " become null, so the
                // root gets no default at all.
                if (mRefVariable.defaultValue != null && mRefVariable.defaultValue.Trim().Length > 0)
                {
                    defaultValue = mRefVariable.defaultValue;
                }
                int? bitLength = null;
                String access = mStandardVariable.accessRights.ToString();
                ushort lIndex = mStandardVariable.index;
                String lUnits = null;
                DeviceParameterExtendedDto rootParameter = new DeviceParameterExtendedDto(
                    new DeviceParameterDto(mStandardVariable.id, nameId, defaultValue, "UIntegerT",
                        null, bitLength, lIndex, null, mStandardVariable.accessRights.ToString(), "0", defaultValue),
                        mStandardVariable.Item);
                List<DeviceParameterExtendedDto> subParamList = new List<DeviceParameterExtendedDto>();

                // Passes the reference's fixed-length restriction to processItem only when the
                // reference marks it as specified.
                if (mRefVariable.fixedLengthRestrictionSpecified)
                {
                    processItem(subParamList, rootParameter, mRefVariable.fixedLengthRestriction);
                } else
                {
                    processItem(subParamList, rootParameter);
                }

                if (subParamList.Count == 0)
                {
                    singleValues = false;
                    deviceParameterList.Add(rootParameter);
                }
                // With a StdRecordItemRef list, only sub-entries whose subindex appears in it are
                // kept, in expansion order. Example: sub-entries 1, 2, 3 and refs for 1 and 3 keep
                // entries 1 and 3. An empty ref list keeps none, so only a root added above can
                // remain.
                if (mRefVariable.StdRecordItemRef != null)
                {
                    List<DeviceParameterExtendedDto> lTmpSubParamList = new List<DeviceParameterExtendedDto>();
                    foreach (DeviceParameterExtendedDto subEntry in subParamList)
                    {
                        Boolean lFound = false;
                        foreach (Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1.StdVariableRefTStdRecordItemRef stdRecordItemRef in mRefVariable.StdRecordItemRef)
                        {
                            if (stdRecordItemRef.subindex == subEntry.getDeviceParameter().ParamSubIndex)
                            {
                                lFound = true;
                                break;
                            }
                        }
                        if (lFound)
                        {
                            lTmpSubParamList.Add(subEntry);
                        }
                    }
                    deviceParameterList.AddRange(lTmpSubParamList);
                } else
                {
                    if (subParamList.Count > 0)
                    {
                        deviceParameterList.AddRange(subParamList);
                    }
                }
                // The standard branch reads RecordItemInfo from the standard definition, not the
                // reference, so only entries that survived the StdRecordItemRef filter are
                // matched.
                Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_0_1.RecordItemInfoT[] lRecordItemInfoT = mStandardVariable.RecordItemInfo;
                if (lRecordItemInfoT != null)
                {
                    foreach (Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_0_1.RecordItemInfoT lRecordItem in lRecordItemInfoT)
                    {
                        foreach (DeviceParameterExtendedDto lDeviceParameterDto in deviceParameterList)
                        {
                            if (lRecordItem.subindex == lDeviceParameterDto.getDeviceParameter().ParamSubIndex)
                            {
                                // Same mapping as the other branches: a case-insensitive "true" or
                                // "false" becomes "1" or "0", anything else, null included, is
                                // copied as is.
                                if ("true".Equals(lRecordItem.defaultValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = "1";
                                } else if ("false".Equals(lRecordItem.defaultValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = "0";
                                } else
                                {
                                    lDeviceParameterDto.getDeviceParameter().DefaultValue = lRecordItem.defaultValue;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a fresh list of the inner DeviceParameterDto objects in deviceParameterList
        /// order.
        /// </summary>
        public List<DeviceParameterDto> getDeviceParameter()
        {
            List<DeviceParameterDto> lResult = new List<DeviceParameterDto>();
            foreach (DeviceParameterExtendedDto dpDto in deviceParameterList)
            {
                lResult.Add(dpDto.getDeviceParameter());
            }

            return lResult;
        }

        /// <summary>
        /// True only when the subindex has enumerated values and is also a value range.
        /// </summary>
        public Boolean isEditFieldAndComboBoxEntry(int? subindex)
        {
            return containsEnums(subindex) && isValueRange(subindex);
        }

        /// <summary>
        /// Tests the item of the source the constructor set; the standard variable is the last
        /// resort and is non-null when neither other source is set.
        /// </summary>
        public Boolean isSubindexAccessSupported()
        {
            if (mVariable != null)
            {
                return subindexAccessSupported(mVariable.Item);
            }
            if (mAbstractVariable != null)
            {
                return subindexAccessSupported(mAbstractVariable.Item);
            }
            return subindexAccessSupported(mStandardVariable.Item);
        }

        public int? getVariableBitLength()
        {
            return variableBitLength;
        }
    }
}
