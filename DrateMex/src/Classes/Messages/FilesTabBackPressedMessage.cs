namespace DrateMex.Classes.Messages
{
    // Back was pressed on the files tab.
    public class FilesTabBackPressedMessage
    {
    }
}
