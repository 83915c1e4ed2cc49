/*
 * What an alert popup shows and what the user answered: Result is true for the positive button.
 */
namespace DrateMex.Popup.Models
{
    public class Alert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string PosButtonText { get; set; }
        public string NegButtonText { get; set; }
        public bool IsTitleVisible { get; set; }
        public bool IsNegButtonVisible { get; set; }
        public bool IsNegButtonDefault { get; set; }
        public double WidthRequest { get; set; }
        public bool Result { get; set; }
    }
}
