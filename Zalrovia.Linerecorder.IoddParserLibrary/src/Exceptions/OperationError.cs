/*
 * Carries an error as a nullable integer code plus message; the BackendErrorCode constructor
 * stores the enum's numeric value.
 */
namespace Zalrovia.Linerecorder.IoddParserLibrary.Exceptions
{
    public class OperationError
    {
        public int? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public OperationError() {
        }

        public OperationError(BackendErrorCode errorCode, string message) {
            this.ErrorCode = (int)errorCode;
            this.ErrorMessage = message;
        }
    }
}
