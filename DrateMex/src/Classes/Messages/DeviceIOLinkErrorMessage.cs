namespace DrateMex.Classes.Messages
{
    // Sender of an IO-Link error of the device.
    public class DeviceIOLinkErrorMessage
    {
    }
}
