namespace DrateMex.Classes.Messages
{
    // The IODD catalogue update was cancelled.
    public class IODDUpdatePageCancelMessage
    {
    }
}
