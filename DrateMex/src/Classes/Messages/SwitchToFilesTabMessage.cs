namespace DrateMex.Classes.Messages
{
    // Asks the app to show the files tab.
    public class SwitchToFilesTabMessage
    {
    }
}
