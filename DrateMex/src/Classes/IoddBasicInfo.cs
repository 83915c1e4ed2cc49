/*
 * Mutable pair of a device id and a file name, filled through property setters.
 */
namespace DrateMex.Classes
{
    internal class IoddBasicInfo
    {
        public int DeviceId { get; set; }
        public string FileName { get; set; }

        public IoddBasicInfo()
        {

        }
    }
}
