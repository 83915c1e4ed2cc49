/*
 * Holds one key/value choice of a combo box with a selection flag; the two-argument constructor
 * leaves it unselected.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    public class ComboboxStringEntryDto
    {
        public string Value;
        public string Key;
        public bool Selected;


        public ComboboxStringEntryDto(string key, string s, bool selected)
        {
            Key = key;
            Value = s;
            Selected = selected;
        }


        public ComboboxStringEntryDto(string key, string s)
            : this(key, s, false)
        {
        }

        public ComboboxStringEntryDto(){ }
        
        /// <summary>
        /// Orders entries by Value using string ordering, not by Key; Value must be non-null.
        /// </summary>
        public int CompareTo(ComboboxStringEntryDto o)
        {
            return Value.CompareTo(o.Value);
        }
    }
}
