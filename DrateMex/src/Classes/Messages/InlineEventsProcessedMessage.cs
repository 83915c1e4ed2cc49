namespace DrateMex.Classes.Messages
{
    // The IO-Link events were updated, for the inline process value page.
    public class InlineEventsProcessedMessage
    {
    }
}
