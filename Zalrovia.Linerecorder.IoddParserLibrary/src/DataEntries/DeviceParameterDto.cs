using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {
    /// <summary>
    /// Device Parameter for IODD-Parser
    /// </summary>
    public class DeviceParameterDto {

        #region constants

        /// <summary>
        /// ACCESSRIGHT_RO
        /// </summary>
        public const String ACCESSRIGHT_RO = "ro";

        /// <summary>
        /// ACCESSRIGHT_RW
        /// </summary>
        public const String ACCESSRIGHT_RW = "rw";

        /// <summary>
        /// ACCESSRIGHT_WO
        /// </summary>
        public const String ACCESSRIGHT_WO = "wo";

        /// <summary>
        /// DATATYPE_RECORD
        /// </summary>
        public const String DATATYPE_RECORD = "RecordT";

        /// <summary>
        /// DATATYPE_BOOLEAN
        /// </summary>
        public const String DATATYPE_BOOLEAN = "BooleanT";

        /// <summary>
        /// DATATYPE_FLOAT
        /// </summary>
        public const String DATATYPE_FLOAT = "Float32T";

        /// <summary>
        /// DATATYPE_INT
        /// </summary>
        public const String DATATYPE_INT = "IntegerT";

        /// <summary>
        /// DATATYPE_UINT
        /// </summary>
        public const String DATATYPE_UINT = "UIntegerT";

        /// <summary>
        /// DATATYPE_STRING
        /// </summary>
        public const String DATATYPE_STRING = "StringT";

        /// <summary>
        /// DATATYPE_OCTETSTRING
        /// </summary>
        public const String DATATYPE_OCTETSTRING = "OctetStringT";

        /// <summary>
        /// DATATYPE_ARRAY
        /// </summary>
        public const String DATATYPE_ARRAY = "ArrayT";


        /// <summary>
        /// DATATYPE_ARRAY_String
        /// </summary>
        public const String DATATYPE_ARRAY_String = "StringT";

        /// <summary>
        /// DATATYPE_TIME
        /// </summary>
        public const String DATATYPE_TIME = "TimeT";

        /// <summary>
        /// DATATYPE_TIMESPAN
        /// </summary>
        public const String DATATYPE_TIMESPAN = "TimeSpanT";

        /// <summary>
        /// no error (global)
        /// </summary>
        public const String NO_ERROR = "0";

        /// <summary>
        /// no error (detailled)
        /// </summary>
        public const String DETAILED_NO_ERROR = "0|0";

        #endregion

        #region variables

        /// <summary>
        /// parameter string.
        /// </summary>
        public String Parameter { get; set; }

        /// <summary>
        /// value string (logical value)
        /// </summary>
        public String Value { get; set; }

        /// <summary>
        /// dataType (coded as in IODD)
        /// </summary>
        public String DataType { get; set; }

        /// <summary>
        /// bit start position
        /// </summary>
        public int? BitOffset { get; set; }

        /// <summary>
        /// bit length
        /// </summary>
        public int? BitLength { get; set; }

        /// <summary>
        /// parameter index
        /// </summary>
        public int ParamIndex { get; set; }

        /// <summary>
        /// parameted subindex
        /// </summary>
        public int? ParamSubIndex { get; set; }

        /// <summary>
        /// dataId.
        /// </summary>
        public String DataId { get; set; }

        /// <summary>
        /// access rights (ro,rw,wo)
        /// </summary>
        public String AccessRights { get; set; }

        /// <summary>
        /// error
        /// </summary>
        public String ErrorCode { get; set; }

        /// <summary>
        /// parameter in default values of Iodd
        /// </summary>
        public String DefaultValue { get; set; }

        /// <summary>
        /// true, if this parameter only being sent together with the array corresponding for it.
        /// It means, for the DIN-Scope (min,max, type) of the array-element
        /// </summary>
        public Boolean PartOfArray { get; set; }

        #endregion

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="bean"></param>
        public DeviceParameterDto(DeviceParameterDto bean) {
            DataId = bean.DataId;
            Parameter = bean.Parameter;
            DataId = bean.DataId;
            BitOffset = bean.BitOffset;
            BitLength = bean.BitLength;
            ParamIndex = bean.ParamIndex;
            ParamSubIndex = bean.ParamSubIndex;
            AccessRights = bean.AccessRights;
            ErrorCode = bean.ErrorCode;
            DefaultValue = bean.DefaultValue;
            PartOfArray = bean.PartOfArray;
            DataType = bean.DataType;
            Value = bean.Value;
        }

        /// <summary>
        /// copy constructor of the elements defined in IODD XML
        /// </summary>
        /// <param name="bean"></param>
        public DeviceParameterDto(DeviceProcessItemDto bean, int pParamIndex) {
            DataId = bean.DataId;
            Parameter = bean.Name;
            DataId = bean.DataId;
            BitOffset = bean.BitOffset;
            BitLength = bean.BitLength;
            ParamIndex = pParamIndex;
            ParamSubIndex = bean.Subindex;
            AccessRights = ACCESSRIGHT_RW;
            ErrorCode = "";
            DefaultValue = "";
            PartOfArray = false;
            DataType = bean.DataType;
            Value = bean.Value;
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public DeviceParameterDto() {
            PartOfArray = false;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        /// <param name="dataType"></param>
        /// <param name="bitOffset"></param>
        /// <param name="bitLength"></param>
        /// <param name="paramIndex"></param>
        /// <param name="paramSubIndex"></param>
        /// <param name="accessRights"></param>
        /// <param name="errorCode"></param>
        /// <param name="defaultValue"></param>
        public DeviceParameterDto(String dataId, String parameter, String value, String dataType, int? bitOffset,
            int? bitLength, int paramIndex, int? paramSubIndex, String accessRights, String errorCode,
            String defaultValue) {
            DataId = dataId;
            Parameter = parameter;
            Value = value;
            DataType = dataType;
            BitOffset = bitOffset;
            BitLength = bitLength;
            ParamIndex = paramIndex;
            ParamSubIndex = paramSubIndex;
            AccessRights = accessRights;
            ErrorCode = errorCode;
            DefaultValue = defaultValue;
            PartOfArray = false;
        }

        /// <summary>
        /// reset ErrorCode, to force refresh
        /// </summary>
        public void resetErrorCode() {
            ErrorCode = null;
        }

        /// <summary>
        /// true, if this parameter has been read with error.
        /// </summary>
        /// <returns></returns>
        public Boolean isError() {
            return ErrorCode != null && !NO_ERROR.Equals(ErrorCode)
                && !DETAILED_NO_ERROR.Equals(ErrorCode);
        }

        /// <summary>
        /// set no error
        /// </summary>
        public void setNoError() {
            ErrorCode = NO_ERROR;
        }

        /// <summary>
        /// true, if this parameter has read-only access (not write access)
        /// </summary>
        /// <returns></returns>
        public Boolean isReadOnly() {
            return AccessRights.Equals(ACCESSRIGHT_RO);
        }

        /// <summary>
        /// set the parameter as read only
        /// </summary>
        public void SetReadOnly() {
            if (ACCESSRIGHT_RW.Equals(AccessRights)) {
                AccessRights = ACCESSRIGHT_RO;
            }
        }

        /// <summary>
        /// return if device paramter is write only
        /// </summary>
        /// <returns></returns>
        public Boolean isWriteOnly() {
            return AccessRights.Equals(ACCESSRIGHT_WO);
        }

        /// <summary>
        /// TRUE, if this parameter is equals to given parameter
        /// </summary>
        /// <param name="pb"></param>
        /// <returns></returns>
        public Boolean isEqual(DeviceParameterDto pb) {
            return isEqual(pb.DataId, pb.ParamSubIndex);
        }

        /// <summary>
        /// true, if this parameter is equals to given parameter
        /// (index and tmthe subindex if available (!=null))
        /// </summary>
        /// <param name="paramIndex"></param>
        /// <param name="subIndex"></param>
        /// <returns></returns>
        public Boolean isEqual(int paramIndex, int? subIndex) {
            Boolean isEqual = ParamIndex == paramIndex;
            if (!isEqual) {
                return false;
            }
            if (ParamSubIndex.HasValue && subIndex.HasValue) {
                if (isEqual) {
                    return ParamSubIndex == subIndex;
                }
                else {
                    return false;
                }
            }
            if (!ParamSubIndex.HasValue && !subIndex.HasValue) {
                return isEqual;
            }
            return false;
        }

        /// <summary>
        /// true, if this parameter is equals to given parameter
        /// (index and tmthe subindex if available (!=null))
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="subIndex"></param>
        /// <returns></returns>
        public Boolean isEqual(string dataId, int? subIndex) {
            var isEqual = DataId.Equals(dataId);
            if (ParamSubIndex.HasValue && subIndex.HasValue) {
                if (isEqual) {
                    return ParamSubIndex == subIndex;
                }
                else {
                    return false;
                }
            }
            if (!ParamSubIndex.HasValue && !subIndex.HasValue) {
                return isEqual;
            }
            return false;
        }

        /// <summary>
        /// returns if parameter belongs to the given data id
        /// </summary>
        /// <param name="dataId"></param>
        /// <returns></returns>
        public bool belongsTo(string dataId) {
            return DataId.Equals(dataId);
        }

        /// <summary>
        /// return, if this paramter is Boolean
        /// </summary>
        /// <returns></returns>
        public bool isBoolean() {
            return DATATYPE_BOOLEAN.Equals(DataType);
        }

        /// <summary>
        /// Compares object with another of same class
        /// </summary>
        /// <param name="pObjectCompareDto"></param>
        /// <param name="pCompareDto"></param>
        internal void CompareObject(Zalrovia.Linerecorder.IoddParserLibrary.IoddServices.ObjectCompareDto pObjectCompareDto,
            DeviceParameterDto pCompareDto) {
            pObjectCompareDto.compareEqual = true;

            if (pCompareDto == null) {
                pObjectCompareDto.compareEqual = false;

                pObjectCompareDto.checkElement(
                    "Parameter",
                    Parameter,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Value",
                    Value,
                    null
                );
                pObjectCompareDto.checkElement(
                    "DataType",
                    DataType,
                    null
                );
                pObjectCompareDto.checkElement(
                    "BitOffset",
                    BitOffset,
                    null
                );
                pObjectCompareDto.checkElement(
                    "BitLength",
                    BitLength,
                    null
                );
                pObjectCompareDto.checkElement(
                    "ParamIndex",
                    ParamIndex,
                    null
                );
                pObjectCompareDto.checkElement(
                    "ParamSubIndex",
                    ParamSubIndex,
                    null
                );
                pObjectCompareDto.checkElement(
                    "DataId",
                    DataId,
                    null
                );
                pObjectCompareDto.checkElement(
                    "AccessRights",
                    AccessRights,
                    null
                );
                pObjectCompareDto.checkElement(
                    "ErrorCode",
                    ErrorCode,
                    null
                );
                pObjectCompareDto.checkElement(
                    "DefaultValue",
                    DefaultValue,
                    null
                );
                pObjectCompareDto.checkElement(
                    "PartOfArray",
                    PartOfArray,
                    null
                );
                pObjectCompareDto.checkElement(
                    "DefaultValue",
                    DefaultValue,
                    null
                );
                return;
            }

            pObjectCompareDto.checkElement(
                "Parameter",
                Parameter,
                pCompareDto.Parameter
            );
            pObjectCompareDto.checkElement(
                "Value",
                Value,
                pCompareDto.Value
            );
            pObjectCompareDto.checkElement(
                "DataType",
                DataType,
                pCompareDto.DataType
            );
            pObjectCompareDto.checkElement(
                "BitOffset",
                BitOffset,
                pCompareDto.BitOffset
            );
            pObjectCompareDto.checkElement(
                "BitLength",
                BitLength,
                pCompareDto.BitLength
            );
            pObjectCompareDto.checkElement(
                "ParamIndex",
                ParamIndex,
                pCompareDto.ParamIndex
            );
            pObjectCompareDto.checkElement(
                "ParamSubIndex",
                ParamSubIndex,
                pCompareDto.ParamSubIndex
            );
            pObjectCompareDto.checkElement(
                "DataId",
                DataId,
                pCompareDto.DataId
            );
            pObjectCompareDto.checkElement(
                "AccessRights",
                AccessRights,
                pCompareDto.AccessRights
            );
            pObjectCompareDto.checkElement(
                "ErrorCode",
                ErrorCode,
                pCompareDto.ErrorCode
            );
            pObjectCompareDto.checkElement(
                "DefaultValue",
                DefaultValue,
                pCompareDto.DefaultValue
            );
            pObjectCompareDto.checkElement(
                "PartOfArray",
                PartOfArray,
                pCompareDto.PartOfArray
            );
            pObjectCompareDto.checkElement(
                "DefaultValue",
                DefaultValue,
                pCompareDto.DefaultValue
            );
        }

        /// <summary>
        /// Shallow copy of DeviceParameterDto
        /// </summary>
        /// <returns></returns>
        public DeviceParameterDto shallowCopy() {
            return (DeviceParameterDto) MemberwiseClone();
        }

        /// <summary>
        /// checks if the current parameter has a Type StringT or OctetStringT.
        /// </summary>
        /// <returns>true if StringT or OctetStringT, false otherwise</returns>
        public bool IsKindOfDatatypeString() {
            return IsKindOfDatatypeString(DataType);
        }

        /// <summary>
        /// checks if the supplied data type is one of StringT or OctetStringT.
        /// </summary>
        /// <returns>true if StringT or OctetStringT, false otherwise</returns>
        public static bool IsKindOfDatatypeString(string dataType) {
            return DATATYPE_OCTETSTRING.Equals(dataType) || DATATYPE_STRING.Equals(dataType);
        }

        /// <summary>
        /// checks if the supplied data type is one of Float, Int or UInt
        /// </summary>
        /// <returns></returns>
        public static bool IsKindOfDatatypeNumber(string dataType) {
            return DATATYPE_FLOAT.Equals(dataType) || DATATYPE_INT.Equals(dataType)
                || DATATYPE_UINT.Equals(dataType);
        }

        /// <summary>
        /// Is the current parameter an OctetString?
        /// </summary>
        /// <returns></returns>
        public bool IsOctetString() {
            return DATATYPE_OCTETSTRING.Equals(DataType);
        }

    }

}
