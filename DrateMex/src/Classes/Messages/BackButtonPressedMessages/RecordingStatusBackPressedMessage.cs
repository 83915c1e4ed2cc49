namespace DrateMex.Classes.Messages.BackButtonPressedMessages
{
    // Back was pressed on the recording settings page, with the recording state.
    public class RecordingStatusBackPressedMessage
    {
        public bool IsRecordingStarted { get; set; }
    }
}
