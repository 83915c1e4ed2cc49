namespace DrateMex.Classes
{
    //Empty class to Enable Focus an VendorID Entry Message
    internal class FocusOnVendorIdEntryMessage
    {
        public FocusOnVendorIdEntryMessage()
        {
        }
    }
}
