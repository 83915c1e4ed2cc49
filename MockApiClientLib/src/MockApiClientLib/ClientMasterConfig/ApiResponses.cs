/*
 * Response objects for client calls. ApiResponse carries a master ID, an error flag, an error
 * message and a string value. ReadAcyclicDataResponse keeps only the flag and the value. The
 * subscribe and unsubscribe replies report a boolean result with a message.
 */
namespace MockApiClientLib.ClientMasterConfig
{
    public class ApiResponse
    {
        public string MasterId { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public string Value { get; set; }
    }

    public class ReadAcyclicDataResponse
    {
        public bool HasError { get; set; }
        public string Value { get; set; }
    }

    public class ProcessValueSubscriptionResponse
    {
        public bool Result { get; set; }
        public string Message { get; set; }
    }
    public class ProcessValueUnsubscribeResponse
    {
        public bool Result { get; set; }
        public string Message { get; set; }
    }

}
