/*
 * Carries one untyped event value; null is stored as given, and handlers may replace it.
 */
using System;

namespace DrateMex.Classes.Utility
{
    public class SingleDataEventArgs : EventArgs
    {
        public object Data { get; set; }
        public SingleDataEventArgs(object data)
        {
            Data = data;
        }
    }
}
