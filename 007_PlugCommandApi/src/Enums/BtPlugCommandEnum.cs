namespace PlugCommandApi.Enums
{
    /// <summary>
    /// An enumeration of the plug commands, NONE of the command here has numerical Ids
    /// </summary>
    public enum BtPlugCommandEnum
    {
        GetIdentity,
        GetIdentityMaster,
        GetTree, 
        GetTreeMaster,
        GetIOTVersion,
        GetIOTCatalogue,
        GetSerialNumber,
        GetHWVersion,
        GetSWVersion,
        GetBTLDVersion,
        GetVendorID,
        GetVendorText,
        GetProductName,
        GetProductID,
        GetProductText,
        GetProductCode,
        GetPlugName,
        SetPlugName,
        GetStartStopRecording,
        SetStartStopRecording,
        GetRecordingParameter,
        SetRecordingParameter,
        GetTimeStamp,
        SetTimeStamp,
        GetStoredDataInfo,
        GetStoredData,
        SetResetStoredData,
        GetKnownDeviceParameter,
        SetFactoryReset,
        SetSecurityPassword,
        GetPDIn,
        GetPDOut,
        GetIOLinkMode,
        GetPQIIn,
        GetPQIOut,
        IOLinkReadAcyclic,
        GetLiveProcessData,
        GetActiveEvents,
        GetIOLinkStatus,
        GetProductCodeMaster,
        GetSerialNumberMaster,
        GetHWRevisionMaster,
        GetSWRevisionMaster,
        GetMACAddressMaster,
        GetFieldBusFirmwareVersionMaster,
        GetIoTNetworkMacAddressMaster,
        GetIoTNetworkIPAddressMaster,
        GetProductNameMulti,
        IoTCoreRequest
        

    }

   
}
