/*
 * Empty base type shared by every generic configuration command.
 */
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public class BaseConfigurationCommand
    {
        public BaseConfigurationCommand() { }


    }
}
