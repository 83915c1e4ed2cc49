namespace DrateMex.Classes.Messages
{
    // The adapter's name was read or changed.
    public class PlugNameReceivedMessage
    {
    }
}
