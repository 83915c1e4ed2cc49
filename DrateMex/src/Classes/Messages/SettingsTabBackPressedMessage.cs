namespace DrateMex.Classes.Messages
{
    // Back was pressed on the settings tab.
    public class SettingsTabBackPressedMessage
    {
    }
}
