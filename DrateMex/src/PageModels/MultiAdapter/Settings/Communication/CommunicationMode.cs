namespace DrateMex.PageModels.MultiAdapter.Settings.Communication
{
    /// <summary>
    /// Places in the navigation stack that NavigateToSpecificPage goes back to: the adapter list, the master overview
    /// and the cockpit.
    /// </summary>
    public static class CommunicationMode
    {
        public const int SensorConfig = 1;
        public const int TCC = 2;
        public const int ValueScreen = 3;
    }
}
