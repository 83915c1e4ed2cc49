/*
 * Command ids of the IoT-Core requests the identification step queues; a reply is matched to its
 * request by this id, so they differ from the other ids in flight (cockpit 1-3, 101; teach 12, 23;
 * simulation 123, 134).
 */
namespace DrateMex.Classes
{
    public enum CommandIds
    {
        DeviceIdId = 501,
        DeviceNameId = 502,
        DeviceSerialId = 503,
        DeviceVendorNameId = 504,
        ProductCodeDecimalId = 505,
        FirmwareCodeDecimalId = 506
    }
}
