namespace PlugCommandApi.Enums
{
    /// <summary>
    /// The new name sent with the set plug name command, written as the "newvalue" of the request data
    /// </summary>
    public class SetDeviceName<T> : CommandValue<T>
    {
        public SetDeviceName(T name) : base(name)
        {
        }
    }
}
