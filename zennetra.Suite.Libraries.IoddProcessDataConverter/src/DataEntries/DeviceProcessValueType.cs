/*
 * Tells consumers how to read a converted value: as a number, as text, or as a range's replacement
 * text.
 */
namespace zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries
{
	public enum DeviceProcessValueType
    {
        NUMERIC_VALUE,
        STRING_VALUE,
        REPLACEMENT_TEXT
    }
}
