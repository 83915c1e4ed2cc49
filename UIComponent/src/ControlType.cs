/*
 * Six control kinds as an enum; values run zero to five in order.
 */
namespace UIComponent
{
    public enum ControlType
    {
        Entry,
        Picker,
        ReadOnly,
        PickerWithEntry,
        Button,
        DatePicker
    }
}
