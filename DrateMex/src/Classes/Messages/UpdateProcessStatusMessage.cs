namespace DrateMex.Classes.Messages
{
    // Sender of a new process status text.
    public class UpdateProcessStatusMessage
    {
    }
}
