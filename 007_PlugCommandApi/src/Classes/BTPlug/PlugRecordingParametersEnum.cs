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
        }
}
