namespace PlugCommandApi.Classes.BTPlug
{
    public enum PlugRecordingParametersEnum
    {
        Stop=0,
        Start=1,
        Reset=2,
        InitRecord=3,
        Recording=4,
        RecordAvailable=5,
        Off=6,
        RestartRecord=7,
        EepromErrorState=8,
        // The stored-data info answers its status with the recording status codes.
        RecIsRunning=Recording,
        DataIsAvailable=RecordAvailable,
        PlugHasData=RecordAvailable,
        NoDataAvailable=Off,
        // The recording settings page names the states it reacts to; the status decoder
        // (BtCommandDispatcher) has no codes of its own for a stop on full memory or on a pulled cable.
        RecordingOn=Recording,
        StoppedByRecordingStopped=RecordAvailable,
        StoppedByPowerOff=Off,
        StoppedOnMemoryFull=9,
        StoppedOnCableDisconnected=10,
        }
}
