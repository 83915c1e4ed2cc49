/*
 * Keeps an ordered list of keyed combo box entries and tracks which one is selected through each
 * entry's Selected flag. Selecting by key rewrites every flag, so one call replaces any earlier
 * selection. When no key matches, a key that looks boolean is converted once and matched again.
 * selectSure and ensureSelection fall back to the first entry, and getSelected reports the key of
 * the first flagged entry.
 */
using System.Collections.Generic;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    public class ComboboxStringListDto
    {
        public List<ComboboxStringEntryDto> ComboboxStringEntryList { get; set; }


        public ComboboxStringListDto()
        {
            ComboboxStringEntryList = new List<ComboboxStringEntryDto>();
        }

        public void add(string key, string s)
        {
            ComboboxStringEntryList.Add(new ComboboxStringEntryDto(key, s));
        }

        public void add(string key, string s, bool selected)
        {
            ComboboxStringEntryList.Add(new ComboboxStringEntryDto(key, s, selected));
        }


        /// <summary>
        /// Sets each entry's flag to whether its key equals the given key, so a miss leaves nothing
        /// selected and duplicate keys all end up flagged; the retry passes false so the boolean
        /// conversion happens at most once.
        /// </summary>
        private void select(string key, bool tryAgainWithValueConversion)
        {
            bool found = false;
            foreach (ComboboxStringEntryDto entry in ComboboxStringEntryList)
            {
                // Entry keys must be non-null because Equals is called on them.
                entry.Selected = entry.Key.Equals(key);
                if (!found)
                {
                    found = entry.Selected;
                }
            }
            if (!found && tryAgainWithValueConversion) {
                //boolean : maybe its not the right format, but referring values could be mapped on the server
                if (DataTypeBooleanT.IsPossibleBooleanValue(key))
                {
                    select(DataTypeBooleanT.ConvertValue(key), false);
                }
            }
        }

        public void select(string key)
        {
            select(key, true);
        }

        /// <summary>
        /// load selected value and select first entry as default if not foundable, return selected entry
        /// </summary>
        public string selectSure(string key) {
            // Example: a key that matches nothing and is not boolean-like clears all flags, so the
            // first entry is chosen; an empty list returns null.
            if (key != null) {
                select(key);
                if (getSelected() == null) {
                    selectFirst();
                }
            }
            else {
                selectFirst();
            }
            return getSelected();
        }

        public void selectFirst()
        {
            // An empty list is left unchanged, so callers may still see no selection.
            if (ComboboxStringEntryList.Count > 0)
            {
                ComboboxStringEntryDto entry = ComboboxStringEntryList[0];
                select(entry.Key);
            }
        }

        public string getSelected()
        {
            // Returns the first flagged key in list order, or null when none is flagged.
            foreach (ComboboxStringEntryDto entry in ComboboxStringEntryList)
            {
                if (entry.Selected)
                {
                    return entry.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// if no selection has been provided, then we select the first entry from the list per default to prevent unwanted parameter changes
        /// </summary>
        public void ensureSelection()
        {
            if (ComboboxStringEntryList.Count > 0 && getSelected() == null)
            {
                selectFirst();
            }
        }

        public ComboboxStringEntryDto getSelectedEntry()
        {
            foreach (ComboboxStringEntryDto entry in ComboboxStringEntryList)
            {
                if (entry.Selected)
                {
                    return entry;
                }
            }
            return null;
        }

        public int getSize()
        {
            return ComboboxStringEntryList.Count;
        }

        public ComboboxStringEntryDto getEntry(int i)
        {
            // Throws ArgumentOutOfRangeException when i is outside 0 to getSize() minus one.
            return ComboboxStringEntryList[i];
        }

        public ComboboxStringEntryDto getEntry(string key)
        {
            // The key must not be null, since Equals is called on it; lookup by key does not
            // change the selection.
            ComboboxStringEntryDto entry = ComboboxStringEntryList.FirstOrDefault(x => key.Equals(x.Key));
            if (entry == null) {
                //boolean : maybe its not the right format, but referring values could be mapped on the server
                if (DataTypeBooleanT.IsPossibleBooleanValue(key))
                {
                    // Only one retry with the converted key is made; if it still misses, null is
                    // returned.
                    key = DataTypeBooleanT.ConvertValue(key);
                    entry = ComboboxStringEntryList.FirstOrDefault(x => key.Equals(x.Key));
                }
            }
            return entry;
        }

    }
}
