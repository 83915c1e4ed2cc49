namespace DrateMex.Classes.Messages
{
    // The IO-Link events of the device were updated.
    public class EventsProcessedMessage
    {
    }
}
