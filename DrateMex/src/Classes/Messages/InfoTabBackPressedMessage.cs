namespace DrateMex.Classes.Messages
{
    // Back was pressed on the info tab.
    public class InfoTabBackPressedMessage
    {
    }
}
