/*
 * Orders device process items by bit offset, ascending; an item whose BitOffset has no value
 * throws when its Value is read.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System;
using System.Collections.Generic;

namespace DrateMex.Classes.Utility.Comparers
{
    public class BitOffsetComparer : IComparer<DeviceProcessItemDto>
    {
        public int Compare(DeviceProcessItemDto x, DeviceProcessItemDto y)
        {
            return x.BitOffset.Value.CompareTo(y.BitOffset.Value);
        }
    }
}
