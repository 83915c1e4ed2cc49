/*
 * Builds IO-Link read commands for single integer values and defines the model that carries a
 * command's response data. GetCommand fills a command type with the index, subindex and command
 * id, attaches an IoTCore read request for the currently selected port, and wraps both in a
 * ConfigurationCommand.
 */
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using PlugCommandApi.Classes;
using PlugCommandApi.Classes.Models.IoTCore.Request;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public class CreateCommand
    {
        public CreateCommand() { }

        /// <summary>
        /// The returned command's id is left unset; only its CommandType is filled.
        /// </summary>
        public ConfigurationCommand<SingleValueCommandType<int>> GetCommand(int commandId, int index, int subIndex)
        {
            ConfigurationCommand<SingleValueCommandType<int>> outputCommand = new ConfigurationCommand<SingleValueCommandType<int>>();


            SingleValueCommandType<int> commandType = new SingleValueCommandType<int>();
            commandType.Index = index;
            commandType.SubIndex = subIndex;
            commandType.CommandId = commandId;

            IoTCoreRequest iotCore = new IoTCoreRequest();
            // The command id is set on the request before the read command is created, so both
            // objects carry the same id.
            iotCore.CommandId = commandType.CommandId;
            // The port comes from the application's current selection, not from a parameter, so
            // the result depends on which port is selected when this runs.
            iotCore.CreateIoLinkReadCommand(App.SelectedPortNumber.Value, index, subIndex);

            commandType.IoTCoreRequest = iotCore;
            outputCommand.CommandType = commandType;
            return outputCommand;
        }
    }


    /// <summary>
    /// Ties response data to the command, configuration step and variable it belongs to.
    /// </summary>
    public class ResponseModel
    {
        public object Data { get; set; }

        public int CommandId { get; set; }

        public int ConfigurationStepId { get; set; }

        public string VariableId { get; set; }

        public CommandTypeEnum CommandType { get; set; }

    }
}
