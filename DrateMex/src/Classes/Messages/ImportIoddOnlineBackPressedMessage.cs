namespace DrateMex.Classes.Messages
{
    // Back was pressed on the IODD import page.
    public class ImportIoddOnlineBackPressedMessage
    {
    }
}
