/*
 * Holds two settable strings, Key and Value, both null until assigned.
 */
namespace UIComponent
{
    public class ModelForPicker
    {
        public ModelForPicker()
        {
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
