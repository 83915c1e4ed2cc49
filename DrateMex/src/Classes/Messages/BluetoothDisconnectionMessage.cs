namespace DrateMex.Classes.Messages
{
    // Tells the pages that the adapter connection was lost.
    public class BluetoothDisconnectionMessage
    {
    }
}
