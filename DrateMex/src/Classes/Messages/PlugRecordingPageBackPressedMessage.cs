namespace DrateMex.Classes.Messages
{
    // Back was pressed on the plug recording page.
    public class PlugRecordingPageBackPressedMessage
    {
    }
}
