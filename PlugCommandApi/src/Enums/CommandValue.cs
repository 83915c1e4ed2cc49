namespace PlugCommandApi.Enums
{
    /// <summary>
    /// The value sent with a plug command, written as the "newvalue" of the request data
    /// </summary>
    public class CommandValue<T>
    {
        public T newvalue;

        public CommandValue(T value)
        {
            newvalue = value;
        }
    }
}
