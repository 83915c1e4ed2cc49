/*
 * Carries a parameter's identifier with its new and old string values for change events; all three
 * are set once, in the constructor.
 */
using System;

namespace DrateMex.Classes.Utility
{
    public class ParameterValueChangedEventArgs : EventArgs
    {
        public string ParameterId
        {
            get;
            private set;
        }

        public string NewValue
        {
            get;
            private set;
        }

        public string OldValue
        {
            get;
            private set;
        }

        /// <summary>
        /// The constructor takes the new value before the old one, so callers must pass them in
        /// that order.
        /// </summary>
        public ParameterValueChangedEventArgs(string parameterId, string newValue, string oldValue)
        {
            ParameterId = parameterId;
            NewValue = newValue;
            OldValue = oldValue;
        }
    }
}
