namespace DrateMex.Classes.Messages
{
    // Closes the download progress and shows the text in message.
    public class ShowMessageAndCloseProgressMessage
    {
        public string message { get; set; }
    }
}
