namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor {

    /// <summary>
    /// Object for exchanging data with IODD (as Hexadecimal values)
    /// </summary>
    public class DeviceParameterExchangeDto {

        /// <summary>
        /// no error
        /// </summary>
        public const string NO_ERROR = "0";

        /// <summary>
        /// Gets or sets the index of the parameter.
        /// </summary>
        /// <value>
        /// The index of the parameter.
        /// </value>
        public int ParamIndex { get; set; }

        /// <summary>
        /// value (as hex)
        /// </summary>
        public string HexValue { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the Data ID.
        /// </summary>
        /// <value>
        /// The data id.
        /// </value>
        public string DataId { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public DeviceParameterExchangeDto() {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="hexValue"></param>
        /// <param name="paramIndex">Index of the parameter.</param>
        public DeviceParameterExchangeDto(string hexValue, int paramIndex) {
            this.ParamIndex = paramIndex;
            this.HexValue = hexValue;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="hexValue"></param>
        /// <param name="paramIndex">Index of the parameter.</param>
        /// <param name="errorCode">The error code.</param>
        public DeviceParameterExchangeDto(string hexValue, int paramIndex, string errorCode) {
            this.ParamIndex = paramIndex;
            this.HexValue = hexValue;
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// returns, if this object has error.
        /// </summary>
        /// <returns></returns>
        public bool isError() {
            return ErrorCode != null && !NO_ERROR.Equals(ErrorCode);
        }

        /// <summary>
        /// returns if DataID property is used
        /// </summary>
        /// <returns></returns>
        public bool IsUsingDataId() {
            return !string.IsNullOrEmpty(this.DataId);
        }

        /// <summary>
        /// sets the code to no error.
        /// </summary>
        public void SetErrorFree() {
            ErrorCode = NO_ERROR;
        }
    }
}
