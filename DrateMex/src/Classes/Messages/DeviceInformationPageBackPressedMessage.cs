namespace DrateMex.Classes.Messages
{
    // Back was pressed on the device information page.
    public class DeviceInformationPageBackPressedMessage
    {
    }
}
