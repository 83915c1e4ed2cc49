namespace PlugCommandApi.Constants
{
    internal enum PortEvents
    {
        SensorNotConnected=0,
        SensorWrong=64,
        SensorInPreoperate=128,
        SensorInOperate=255,
        DeviceStatusInfoDeactivated  =0,
        DeviceStatusInfoNoDevice=1,
        DeviceStatusInfoModeIoLink=2,
        DeviceStatusInfoModeSIOIn=3,
        DeviceStatusInfoModeSIOOut=4
    }

    public enum PortEventType
    {
        DeviceAdded=0,
        DeviceRemoved=1,
        Unknown=2,
        Removed=DeviceRemoved,
        AttachedDetaching=DeviceAdded,
        DetachingAttaching=DeviceRemoved
    }

    /// <summary>
    /// The types of events: ProcessValue, IoLinkEvent and PortEvent
    /// </summary>
    public enum EventType
    {
        ProcessValue, IoLinkEvent,PortEvent
    }
    internal enum MasterCommands
    {
        MasterDetails, //Gives a js response with all objects as keys, with their respective values
        PortsDeviceIds,
        PortsVendorIds,
        PortsAppTags,
        PortsProductNames,
        MockPortsProductNames
    }
}
