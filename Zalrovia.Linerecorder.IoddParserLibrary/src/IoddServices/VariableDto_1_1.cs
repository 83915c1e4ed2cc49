/*
 * Turns one IODD 1.1 variable into a list of device parameter entries. The source is one of three
 * kinds: a device collection variable, an abstract variable, or a standard variable together with
 * the device's reference to it. The constructor used sets one field and so picks the branch
 * loadDeviceParameter runs. Each branch builds a parent entry and lets the inherited processItem
 * add child entries. The parent is kept only when no children appear, and default values are then
 * overwritten per subindex, with "true"/"false" stored as "1"/"0". Results collect in the
 * inherited deviceParameterList, which getDeviceParameter unwraps.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices {

    /// <summary>
    /// JSON IODD implementation of <see cref="IVariable"/>.
    /// </summary>
    class VariableDto_1_1 : AbstractVariableDto_1_1, VariableInterface {

        /// <summary>
        /// Exactly one of mVariable, mAbstractVariable and mStandardVariable is non-null, because
        /// each constructor sets only its own one and rejects null. Every method tests them in this
        /// order.
        /// </summary>
        private VariableCollectionTVariable mVariable;
        private AbstractVariableT mAbstractVariable;

        private IODDStandardVariableT mStandardVariable;
        /// <summary>
        /// Set only by the standard-variable constructor. It supplies the default value, the
        /// optional fixed length restriction and the list of standard record items that decides
        /// which children are kept.
        /// </summary>
        private StdVariableRefT mRefVariable;

        #region constructor

        /// <summary>
        /// Throws a plain Exception for a null variable before storing anything. Loading runs
        /// inside the constructor, so a finished instance already has its parameter list filled.
        /// </summary>
        public VariableDto_1_1(
            IoddDeviceDto_1_1 pIoddDeviceDto,
            VariableCollectionTVariable pVariable
        ) {
            if (pVariable == null) {
                throw new Exception("null Value not allowed.");
            }
            mVariable = pVariable;
            mIoddDeviceDto = pIoddDeviceDto;
            loadDeviceParameter();
        }

        /// <summary>
        /// For this source the load step reads no index and no default from the variable: the index
        /// is fixed to 1 and the default starts as null.
        /// </summary>
        public VariableDto_1_1(
            IoddDeviceDto_1_1 pIoddDeviceDto,
            AbstractVariableT pVariable
        ) {
            if (pVariable == null) {
                throw new Exception("null Value not allowed.");
            }
            mAbstractVariable = pVariable;
            mIoddDeviceDto = pIoddDeviceDto;
            loadDeviceParameter();
        }

        /// <summary>
        /// pRefVariable must be non-null, because the load step reads its defaultValue,
        /// fixedLengthRestrictionSpecified and StdRecordItemRef without checking.
        /// </summary>
        public VariableDto_1_1(
            IoddDeviceDto_1_1 pIoddDeviceDto,
            IODDStandardVariableT pVariable,
            StdVariableRefT pRefVariable
        ) {
            if (pVariable == null) {
                throw new Exception("null Value not allowed.");
            }
            mStandardVariable = pVariable;
            mRefVariable = pRefVariable;
            mIoddDeviceDto = pIoddDeviceDto;
            loadDeviceParameter();
        }

        #endregion

        #region methods

        private void loadDeviceParameter() {
            // use generalized variable object
            if (mVariable != null) {
                // The description falls back to the name's text id. When both are missing, nameId
                // and descriptionId keep whatever values they already had.
                if (mVariable.Name != null) {
                    nameId = mVariable.Name.textId;
                }
                if (mVariable.Description != null) {
                    descriptionId = mVariable.Description.textId;
                } else if (mVariable.Name != null) {
                    // use name as description, if description is missing,
                    // because in some IODDs the Description element is missing.
                    descriptionId = mVariable.Name.textId;
                }
                // The parent entry always gets data type "UIntegerT". Its bit offset, bit length
                // and subindex are null, its error code is "0", and the defaultValue fills both
                // the value and the default. The variable's Item is passed along with the entry.
                String objectId = mVariable.id;
                String defaultValue = mVariable.defaultValue;
                String accessRights = mVariable.accessRights.ToString();
                String dataType = "UIntegerT";
                UInt16 index = mVariable.index;

                DeviceParameterExtendedDto deviceParam =
                    new DeviceParameterExtendedDto(
                            new DeviceParameterDto(
                                    dataId: objectId,
                                    parameter: nameId,
                                    value: defaultValue,
                                    dataType: dataType,
                                    bitOffset: null,
                                    bitLength: null,
                                    paramIndex: index,
                                    paramSubIndex: null,
                                    accessRights: mVariable.accessRights.ToString(),
                                    errorCode: "0",
                                    defaultValue: defaultValue
                            ),
                            mVariable.Item
                        );
                // Children go into this separate list so that its count, after processItem,
                // decides whether the parent is kept. If processItem adds three entries, only
                // those three enter deviceParameterList; if it adds none, the parent takes their
                // place.
                List<DeviceParameterExtendedDto> subDeviceParamList = new List<DeviceParameterExtendedDto>();
                processItem(subDeviceParamList, deviceParam);

                // case: add parent device parameter, if no child parameters presents
                if (subDeviceParamList.Count == 0) {
                    deviceParameterList.Add(deviceParam);
                }
                deviceParameterList.AddRange(subDeviceParamList);

                // add default values
                IoddObjects_1_1.RecordItemInfoT[] standardRecordItem = mVariable.RecordItemInfo;
                // For each record item info, the first entry in deviceParameterList with the same
                // subindex gets a new default: "TRUE" or "true" becomes "1", "False" becomes "0",
                // and any other text, null included, is copied as is. Each info updates at most
                // one entry because of the break.
                if (standardRecordItem != null) {
                    foreach (IoddObjects_1_1.RecordItemInfoT iterRecordItem in standardRecordItem) {
                        foreach (DeviceParameterExtendedDto deviceParamExtended in deviceParameterList) {
                            if (iterRecordItem.subindex == (deviceParamExtended.getDeviceParameter()).ParamSubIndex) {
                                if ("true".Equals(iterRecordItem.defaultValue?.ToLower(CultureInfo.InvariantCulture))) {
                                    deviceParamExtended.getDeviceParameter().DefaultValue = "1";
                                    break;
                                } else if ("false".Equals(iterRecordItem.defaultValue?.ToLower(CultureInfo.InvariantCulture))) {
                                    deviceParamExtended.getDeviceParameter().DefaultValue = "0";
                                    break;
                                }
                                deviceParamExtended.getDeviceParameter().DefaultValue = iterRecordItem.defaultValue;
                                break;
                            }
                        }
                    }
                }
            } else if (mAbstractVariable != null) {
                // Follows the same steps as the first branch, except that the index is 1 and the
                // parent's value and default start as null.
                if (mAbstractVariable.Name != null) {
                    nameId = mAbstractVariable.Name.textId;
                }
                if (mAbstractVariable.Description != null) {
                    descriptionId = mAbstractVariable.Description.textId;
                } else if (mAbstractVariable.Name != null) {
                    // use name as description, if description is missing,
                    // because in some IODDs the Description element is missing.
                    descriptionId = mAbstractVariable.Name.textId;
                }
                String objectId = mAbstractVariable.id;
                String defaultValue = null;

                String accessRights = mAbstractVariable.accessRights.ToString();
                String dataType = "UIntegerT";
                UInt16 index = 1;

                DeviceParameterExtendedDto deviceParam =
                    new DeviceParameterExtendedDto(
                            new DeviceParameterDto(
                                    dataId: objectId,
                                    parameter: nameId,
                                    value: defaultValue,
                                    dataType: dataType,
                                    bitOffset: null,
                                    bitLength: null,
                                    paramIndex: index,
                                    paramSubIndex: null,
                                    accessRights: mAbstractVariable.accessRights.ToString(),
                                    errorCode: "0",
                                    defaultValue: defaultValue
                            ),
                            mAbstractVariable.Item
                        );
                List<DeviceParameterExtendedDto> subDeviceParamList = new List<DeviceParameterExtendedDto>();
                processItem(subDeviceParamList, deviceParam);

                // case: add parent device parameter, if no child parameters presents
                if (subDeviceParamList.Count == 0) {
                    deviceParameterList.Add(deviceParam);
                }
                deviceParameterList.AddRange(subDeviceParamList);

                // add default values
                IoddObjects_1_1.RecordItemInfoT[] standardRecordItem = mAbstractVariable.RecordItemInfo;
                if (standardRecordItem != null) {
                    foreach (IoddObjects_1_1.RecordItemInfoT iterRecordItem in standardRecordItem) {
                        foreach (DeviceParameterExtendedDto deviceParamExtended in deviceParameterList) {
                            if (iterRecordItem.subindex == (deviceParamExtended.getDeviceParameter()).ParamSubIndex) {
                                if ("true".Equals(iterRecordItem.defaultValue?.ToLower(CultureInfo.InvariantCulture))) {
                                    deviceParamExtended.getDeviceParameter().DefaultValue = "1";
                                    break;
                                } else if ("false".Equals(iterRecordItem.defaultValue?.ToLower(CultureInfo.InvariantCulture))) {
                                    deviceParamExtended.getDeviceParameter().DefaultValue = "0";
                                    break;
                                }
                                deviceParamExtended.getDeviceParameter().DefaultValue = iterRecordItem.defaultValue;
                                break;
                            }
                        }
                    }
                }
            } else if (mStandardVariable != null) {
                if (mStandardVariable.Name != null) {
                    nameId = mStandardVariable.Name.textId;
                }
                if (mStandardVariable.Description != null) {
                    descriptionId = mStandardVariable.Description.textId;
                } else if (mStandardVariable.Name != null) {
                    // use name as description, if description is missing,
                    // because in some IODDs the Description element is missing.
                    descriptionId = mStandardVariable.Name.textId;
                }
                String objectId = mStandardVariable.id;
                String defaultValue = null;
                // The reference's default is used only when it has non-whitespace content, so "
                // " leaves the default null. fixedLength stays null, so the parent entry has no
                // bit length.
                if (mRefVariable.defaultValue != null && mRefVariable.defaultValue.Trim().Length > 0) {
                    defaultValue = mRefVariable.defaultValue;
                }
                int? fixedLength = null;

                String accessRights = mStandardVariable.accessRights.ToString();
                String dataType = "UIntegerT";
                UInt16 index = mStandardVariable.index;

                DeviceParameterExtendedDto deviceParam =
                    new DeviceParameterExtendedDto(
                            new DeviceParameterDto(
                                    dataId: objectId,
                                    parameter: nameId,
                                    value: defaultValue,
                                    dataType: dataType,
                                    bitOffset: null,
                                    bitLength: fixedLength,
                                    paramIndex: index,
                                    paramSubIndex: null,
                                    accessRights: mStandardVariable.accessRights.ToString(),
                                    errorCode: "0",
                                    defaultValue: defaultValue
                            ),
                            mStandardVariable.Item
                        );
                List<DeviceParameterExtendedDto> subDeviceParamList = new List<DeviceParameterExtendedDto>();
                // The restriction value is used only when its Specified flag is set; otherwise the
                // overload without a restriction runs.
                if (mRefVariable.fixedLengthRestrictionSpecified) {
                    processItem(subDeviceParamList, deviceParam, mRefVariable.fixedLengthRestriction);
                } else {
                    processItem(subDeviceParamList, deviceParam);
                }

                // case: subDeviceParamList is empty
                //      => add parent device parameter, if no child parameters presents
                if (subDeviceParamList.Count == 0) {
                    deviceParameterList.Add(deviceParam);
                }

                // add default value to subDeviceParamList
                if (mRefVariable.StdRecordItemRef != null) {
                    List<DeviceParameterExtendedDto> detectedStandardRecordItemList = new List<DeviceParameterExtendedDto>();
                    foreach (DeviceParameterExtendedDto deviceParamExtended in subDeviceParamList) {
                        Boolean isStandardRecordItem = false;

                        // do nothing, if the device parameter is a specific recordItem
                        foreach (StdRecordItemRefT stdRecordItemRef in mRefVariable.StdRecordItemRef) {
                            if (stdRecordItemRef.subindex == deviceParamExtended.getDeviceParameter().ParamSubIndex) {
                                if (stdRecordItemRef.defaultValue != null) {
                                    if ("true".Equals(stdRecordItemRef.defaultValue.ToLower(CultureInfo.InvariantCulture))) {
                                        deviceParamExtended.getDeviceParameter().DefaultValue = "1";
                                    } else if ("false".Equals(stdRecordItemRef.defaultValue.ToLower(CultureInfo.InvariantCulture))) {
                                        deviceParamExtended.getDeviceParameter().DefaultValue = "0";
                                    } else {
                                        deviceParamExtended.getDeviceParameter().DefaultValue = stdRecordItemRef.defaultValue.ToLower(CultureInfo.InvariantCulture);
                                    }
                                }
                                isStandardRecordItem = true;
                                break;
                            }
                        }
                        if (isStandardRecordItem) {
                            detectedStandardRecordItemList.Add(deviceParamExtended);
                        }
                    }
                    // add the new filtered StandardRecordItem device parameter to deviceParameterList
                    deviceParameterList.AddRange(detectedStandardRecordItemList);
                } else {
                    if (subDeviceParamList.Count > 0) {
                        deviceParameterList.AddRange(subDeviceParamList);
                    }
                }
                // overwrite default values with informations of RecordItemInfo
                IoddStandardObjects_1_1.RecordItemInfoT[] standardRecordItem = mStandardVariable.RecordItemInfo;
                if (standardRecordItem != null) {
                    foreach (IoddStandardObjects_1_1.RecordItemInfoT iterRecordItem in standardRecordItem) {
                        foreach (DeviceParameterExtendedDto deviceParamExtended in deviceParameterList) {
                            if (iterRecordItem.subindex == (deviceParamExtended.getDeviceParameter()).ParamSubIndex) {
                                if ("true".Equals(iterRecordItem.defaultValue, StringComparison.OrdinalIgnoreCase)) {
                                    deviceParamExtended.getDeviceParameter().DefaultValue = "1";
                                } else if ("false".Equals(iterRecordItem.defaultValue, StringComparison.OrdinalIgnoreCase)) {
                                    deviceParamExtended.getDeviceParameter().DefaultValue = "0";
                                } else {
                                    deviceParamExtended.getDeviceParameter().DefaultValue = iterRecordItem.defaultValue;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the list of device parameters from IODD.
        /// Returns empty list, if no parameter available.
        /// </summary>
        /// <returns></returns>
        public new List<DeviceParameterDto> getDeviceParameter() {
            // Builds a new list on each call, in deviceParameterList order. Because of the 'new'
            // modifier, a caller holding the base type reaches the base class method instead of
            // this one.
            List<DeviceParameterDto> subDeviceParamList = new List<DeviceParameterDto>();
            foreach (DeviceParameterExtendedDto deviceParameterExtended in deviceParameterList) {
                subDeviceParamList.Add(deviceParameterExtended.getDeviceParameter());
            }
            return subDeviceParamList;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so isValueRange is not called when containsEnums returns
        /// false. A null subindex is passed to both checks.
        /// </summary>
        public Boolean isEditFieldAndComboBoxEntry(int? subindex) {
            return containsEnums(subindex)
                    && isValueRange(subindex);
        }

        /// <summary>
        /// Checks the Item of whichever source is set, in the same order as the load step. The last
        /// line is reached only for an instance built by the standard-variable constructor.
        /// </summary>
        public Boolean isSubindexAccessSupported() {
            if (mVariable != null) {
                return subindexAccessSupported(mVariable.Item);
            }
            if (mAbstractVariable != null) {
                return subindexAccessSupported(mAbstractVariable.Item);
            }
            return subindexAccessSupported(mStandardVariable.Item);
        }

        /// <summary>
        /// Returns the inherited variableBitLength, which this class never assigns directly, so it
        /// may be null.
        /// </summary>
        public int? getVariableBitLength() {
            return this.variableBitLength;
        }

        #endregion

    }

}
