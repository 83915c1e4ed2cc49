namespace DrateMex.Classes.Messages
{
    // Sender of newly decoded process values.
    public class ProcessValueReceivedMessage
    {
    }
}
