/*
 * Base of the command types a ConfigurationCommand carries: the step it belongs to and the id of
 * the IoT-Core command it sends.
 */
namespace DrateMex.Classes.ParameterizationConfiguration.CommandTypes
{
    public abstract class BaseCommandType
    {
        public int CommandId { get; set; }

        public int ConfigurationStepId { get; set; }
    }
}
