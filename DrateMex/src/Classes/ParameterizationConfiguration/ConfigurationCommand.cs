/*
 * Generic configuration command pairing a string id with a typed command payload.
 */
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    /// <summary>
    /// The constraint limits the payload to BaseCommandType subclasses, and the non-generic base
    /// gives callers one common type for mixed payload types.
    /// </summary>
    public class ConfigurationCommand<T> : BaseConfigurationCommand where T : BaseCommandType
    {
        public string id { get; set; }

        public T CommandType { get; set; }

        public ConfigurationCommand() { }

    }
}
