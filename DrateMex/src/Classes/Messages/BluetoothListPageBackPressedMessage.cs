namespace DrateMex.Classes.Messages
{
    // Back was pressed on the adapter scan page.
    public class BluetoothListPageBackPressedMessage
    {
    }
}
