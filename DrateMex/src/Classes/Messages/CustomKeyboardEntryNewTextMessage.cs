namespace DrateMex.Classes.Messages
{
    // Sender of the text typed on the custom keyboard entry.
    public class CustomKeyboardEntryNewTextMessage
    {
    }
}
