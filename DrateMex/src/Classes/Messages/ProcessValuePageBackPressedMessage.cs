namespace DrateMex.Classes.Messages
{
    // Back was pressed on the process value page.
    public class ProcessValuePageBackPressedMessage
    {
    }
}
