/*
 * State of the IO-Link device at an inline adapter as the adapter's IO-Link status command reports
 * it; 2 means the device communicates.
 */
namespace DrateMex.PageModels
{
    public enum IoLinkSensorStatusEnum
    {
        Communicating = 2
    }
}
