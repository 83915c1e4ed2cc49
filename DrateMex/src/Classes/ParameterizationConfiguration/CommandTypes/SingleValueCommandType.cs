/*
 * One parameter of a configuration step. Value holds what was read from the device and
 * CurrentValue shows it as text; NewValue holds the user's edit, so the command is dirty while an
 * edit differs from the value read. FireCommand sends IoTCoreRequest and hands the reply, or the
 * command name on failure, to ResposeDataListener.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;

namespace DrateMex.Classes.ParameterizationConfiguration.CommandTypes
{
    public class SingleValueCommandType<T> : BaseCommandType
    {
        public int Index { get; set; }

        public int SubIndex { get; set; }

        public string CommandName { get; set; }

        public bool IsExecutable { get; set; }

        public bool IsButtonTapped { get; set; }

        public DeviceParameterEditEntryDto DeviceParameterDto { get; set; }

        public T Value { get; set; }

        public string CurrentValue => Value?.ToString();

        public string NewValue { get; set; }

        public bool IsDirty => NewValue != null && NewValue != CurrentValue;

        public IoTCoreRequest IoTCoreRequest { get; set; }

        public IResponseDataListener ResposeDataListener { get; set; }

        public void FireCommand()
        {
            var response = IoTCoreRequest.SendCommand();
            if (response.objectToReturn == null)
            {
                ResposeDataListener?.OnError(IoTCoreRequest.CommandName);
                return;
            }

            ResposeDataListener?.OnResponseDataReceived(new ResponseModel
            {
                Data = response.objectToReturn,
                CommandId = CommandId,
                ConfigurationStepId = ConfigurationStepId,
                VariableId = CommandName,
                CommandType = CommandTypeEnum.READ
            });
        }
    }
}
