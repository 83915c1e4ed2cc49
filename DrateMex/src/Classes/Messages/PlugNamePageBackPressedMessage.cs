namespace DrateMex.Classes.Messages
{
    // Back was pressed on the adapter name page.
    public class PlugNamePageBackPressedMessage
    {
    }
}
