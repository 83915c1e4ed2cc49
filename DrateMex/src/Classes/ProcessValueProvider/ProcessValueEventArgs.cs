/*
 * Event argument types for process value updates and IO-Link data. The first carries the input and
 * output process value lists with the raw response text; the second carries one untyped payload.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using System;
using System.Collections.Generic;

namespace DrateMex.Classes.ProcessValueProvider
{
    public class ProcessValueEventArgs : EventArgs
    {
        public List<DeviceProcessValueDto> PDList { get; set; }

        public List<DeviceProcessValueDto> PDOutList { get; set; }

        public string ResponseData { get; set; }
    }

    public class IOLinkEventArgs : EventArgs
    {
        public object Data { get; set; }
    }
}
