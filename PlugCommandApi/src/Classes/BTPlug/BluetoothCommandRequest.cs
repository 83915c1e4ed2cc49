using PlugCommandApi.Enums;

namespace PlugCommandApi.Classes.BTPlug
{
    /// <summary>
    /// Use this to specify a command and the command type, when making a request 
    /// to send a command
    /// </summary>
    internal class BluetoothCommandRequest
    {
        private string _jsonCommand;
        private  BtPlugCommandEnum _commandType;
        /// <summary>
        /// The exact command to send to the plug
        /// </summary>
        public string JsonCommand
        {
            get { return _jsonCommand; }
            private set { _jsonCommand = value; }
        }
        /// <summary>
        /// The command type, it is an enum defined in the enums core class
        /// </summary>
        public BtPlugCommandEnum CommandType
        {
            get { return _commandType; }
            private set { _commandType = value; }
        }

        /// <summary>
        /// The constructor takes two arguments
        /// 1. The command being sent
        /// 2. the command type. use BtPlugCommandEnum to select the commandType
        /// </summary>
        public BluetoothCommandRequest(BtPlugCommandEnum commandType, string jsonCommand)
        {
            this.CommandType = commandType;
            this.JsonCommand = jsonCommand;
        }
       
    }
}
