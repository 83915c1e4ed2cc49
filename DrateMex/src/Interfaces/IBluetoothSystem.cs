/*
 * A platform hook that opens the device's Bluetooth settings screen.
 */
namespace DrateMex.Interfaces
{
    public interface IBluetoothSystem
    {
        void OpenBluetoothSettings();
    }
}
