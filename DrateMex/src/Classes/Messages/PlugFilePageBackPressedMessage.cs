namespace DrateMex.Classes.Messages
{
    // Back was pressed on the plug file page.
    public class PlugFilePageBackPressedMessage
    {
    }
}
