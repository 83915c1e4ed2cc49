using System;

namespace Plugin.CrossBluetooth.Shared.Classes.Models
{
    public class ApiResponse<T>
    {       
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is success.
        /// </summary>
        /// <value><c>true</c> if this instance is success; otherwise, <c>false</c>.</value>
        public bool IsSuccess { get; set; }

        //Gets or sets the data.
        public T Data { get; set; }

        /// <summary>
        /// Gets or sets the commandid.
        /// </summary>
        /// <value>The commandid.</value>
        public string CommandId { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; set; }
    }
}
