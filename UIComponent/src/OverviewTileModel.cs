/*
 * Holds a text label and its value as two settable strings, both null until assigned.
 */
namespace UIComponent
{
    public class OverviewTileModel
    {
        public string LabelText { get; set; }
        public string LabelValue { get; set; }
    }
}
