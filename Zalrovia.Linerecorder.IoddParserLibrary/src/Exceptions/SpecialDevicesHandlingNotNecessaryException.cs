using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Exceptions
{
    /// <summary>
    /// Thrown when the Special Device Handling library is not necessary, because the expected float limits conform to the IEEE-754 semantics.
    /// </summary>
    internal class SpecialDevicesHandlingNotNecessaryException : Exception
    {
        public SpecialDevicesHandlingNotNecessaryException() : base()
        {
        }
    }
}
