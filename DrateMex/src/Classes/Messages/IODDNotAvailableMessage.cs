namespace DrateMex.Classes.Messages
{
    // No IODD is available for the connected device.
    public class IODDNotAvailableMessage
    {
    }
}
