namespace DrateMex.Classes.Messages
{
    // Back was pressed on the home tab.
    public class HomeTabBackPressedMessage
    {
    }
}
