namespace DrateMex.Classes.Messages
{
    // Another device was attached to the adapter port.
    public class ProcessValueDeviceChangedMessage
    {
    }
}
