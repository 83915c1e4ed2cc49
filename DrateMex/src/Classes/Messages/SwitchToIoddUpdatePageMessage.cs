namespace DrateMex.Classes.Messages
{
    // Asks the files tab to open the IODD update page.
    public class SwitchToIoddUpdatePageMessage
    {
    }
}
