namespace DrateMex.Classes.Messages
{
    // Back was pressed on the IODD update page.
    public class IODDUpdatePageBackPressedMessage
    {
    }
}
