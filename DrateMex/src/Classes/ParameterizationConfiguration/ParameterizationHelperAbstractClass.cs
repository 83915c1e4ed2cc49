/*
 * Base class for step-based parameterization helpers, built around the shared
 * ParameterConfigurationSingleton. Subclasses supply step IDs, the commands for each step and a
 * process-value fetch flag. A setup sequence first calls SetConfigurationSteps to add the steps,
 * then CreateConfigurationCommands to fill each one through the abstract hook, then
 * GetValuesForParameters to bind each command to an edit entry and prefill its values.
 * GetListOfBaseConfigurationCommands turns encoded variable strings into commands that the hook
 * can return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Services;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public abstract class ParameterizationHelperAbstractClass
    {
        public string IsFor = "";
        protected IParameterValuesReaderAndWriter IParameterValuesReaderAndWriter { get; set; }



        /// <summary>
        /// Called once per step by CreateConfigurationCommands, receiving that step's
        /// IndexOfCommandStep.
        /// </summary>
        protected abstract List<BaseConfigurationCommand> GetAllConfigurationCommandsForGivenStep(List<DeviceParameterEditEntryDto> deviceParamterDtos, int indexOfStep);

        /// <summary>
        /// Receives the indexes 0 to totalSteps − 1 from SetConfigurationSteps.
        /// </summary>
        protected abstract string GenerateIDForConfigurationStep(int index);

        protected abstract bool IsProcessValueBeingFetched();

        protected abstract void SetProcessValueIsBeingFetched(bool flag);

        protected ConfigurationStep GetConfigurationStep(string id)
        {
            return new ConfigurationStep() { ID = id };
        }

        public void StartWritingParameterValues(IParameterValuesReaderAndWriter callback)
        {
        }


        /// <summary>
        /// For each command, the match is the first edit entry whose Parameter equals that of the
        /// command's current DTO. If the command has no DTO, the match is an entry whose Parameter
        /// equals its CommandName.
        /// </summary>
        protected void GetValuesForParameters(List<DeviceParameterEditEntryDto> editEntryDtos)
        {
            foreach (var configurationStep in ParameterConfigurationSingleton.GetInstance().ConfigurationSteps)
            {
                foreach (var configurationCommand in configurationStep.ConfigurationCommands)
                {
                    var command = configurationCommand as ConfigurationCommand<SingleValueCommandType<object>>;

                    var entryDto = editEntryDtos.Find(x =>
                    {
                        if (command.CommandType.DeviceParameterDto != null
                        ) //Find the value to prefill with given entryDto for DeviceParameter
                        {
                            if (x.DeviceParameter.Parameter.Equals(command.CommandType.DeviceParameterDto?.DeviceParameter
                                    .Parameter))
                            {
                                return true;
                            }
                        }
                        else if (x.DeviceParameter.Parameter.Equals(command.CommandType
                                     .CommandName)) //Find the value to prefill with given entryDto for CommandName
                        {
                            return true;
                        }

                        return false;

                    }); // Here we can fetch value

                    // The DTO is replaced by the match, which may be null if no entry fits.
                    command.CommandType.DeviceParameterDto = entryDto;
                    if (command.CommandType.DeviceParameterDto != null)
                    {
                        command.CommandType.Value = command.CommandType.DeviceParameterDto.DeviceParameter.Value;
                        // Setting NewValue to the freshly read current value makes the command
                        // start out unedited.
                        command.CommandType.NewValue = command.CommandType.CurrentValue;
                    }
                    else //tihs is for special executable commands
                    {
                        // Without a match, the command type is rebuilt with a null entry, keeping
                        // the executable flag and name. Its ConfigurationStepId becomes the step's
                        // IndexOfCommandStep, and the command's id stays as it was.
                        command.CommandType =
                            (GetConfigurationCommand(entryDto, configurationStep.IndexOfCommandStep, command.CommandType.IsExecutable, command.CommandType.CommandName) as
                                ConfigurationCommand<SingleValueCommandType<object>>).CommandType;
                    }
                }
            }
        }

        protected List<DeviceParameterEditEntryDto> GetAllEditableDeviceParameters(string deviceId, string locale)
        {
            // This is the same list that DeInitSingleton clears.
            return ProcessValuesReaderWriter.Instance.DeviceParameterEdits;
        }

        /// <summary>
        /// Returns false and changes nothing when the count already equals totalSteps. Otherwise it
        /// appends totalSteps new steps and returns true, so it expects an empty list; for example,
        /// 0 existing steps with totalSteps 3 gives IDs for 0, 1 and 2.
        /// </summary>
        protected bool SetConfigurationSteps(int totalSteps, string deviceId)
        {
            if (ParameterConfigurationSingleton.GetInstance().ConfigurationSteps?.Count == totalSteps)
            {
                return false;
            }
            for (int i = 0; i < totalSteps; i++)
            {
                ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Add(GetConfigurationStep(GenerateIDForConfigurationStep(i)));
            }

            return true;
        }

        protected void CreateConfigurationCommands(List<DeviceParameterEditEntryDto> deviceParamterDtos)
        {
            foreach (var step in ParameterConfigurationSingleton.GetInstance().ConfigurationSteps)
            {
                // AddRange appends, so calling this again on the same steps adds every command a
                // second time.
                step.ConfigurationCommands.AddRange(GetConfigurationCommandList(deviceParamterDtos, step.IndexOfCommandStep));
            }
        }

        private List<BaseConfigurationCommand> GetConfigurationCommandList(List<DeviceParameterEditEntryDto> deviceParamterDtos, int indexOfStep)
        {
            return GetAllConfigurationCommandsForGivenStep(deviceParamterDtos, indexOfStep);
        }

        /// <summary>
        /// The id comes from deviceParameter.Name, so this overload needs a non-null entry.
        /// IsExecutable keeps its default value.
        /// </summary>
        protected BaseConfigurationCommand GetConfigurationCommand(DeviceParameterEditEntryDto deviceParameter, int indexOfStep)
        {
            var retVal = new ConfigurationCommand<SingleValueCommandType<object>>();
            var commandType = new SingleValueCommandType<object>
            {
                ConfigurationStepId = indexOfStep,
                DeviceParameterDto = deviceParameter
            };

            retVal.CommandType = commandType;

            retVal.id = deviceParameter.Name;

            return retVal;

        }



        /// <summary>
        /// Each variable has the form id#subIndex#flag, and the last two parts are optional. For
        /// example, "60#2#0" gives id 60, subindex 2 and a non-executable command; a missing flag
        /// means executable.
        /// </summary>
        protected List<BaseConfigurationCommand> GetListOfBaseConfigurationCommands(List<string> variables, List<DeviceParameterEditEntryDto> deviceParamterDtos, int indexOfStep)
        {
            List<BaseConfigurationCommand> commands = new List<BaseConfigurationCommand>();
            variables.ForEach((variable) =>
            {
                var parts = variable.Split('#');
                var variableId = parts[0];
                var subIndex = "";
                var isExecutable = true;
                if (parts.Length > 1)
                {
                    subIndex = parts[1];
                }
                if (parts.Length > 2)
                {
                    // int.Parse throws if the flag is not a number; the same holds for the
                    // subindex in the lookup below.
                    isExecutable = int.Parse(parts[2]) != 0;
                }

                DeviceParameterEditEntryDto result;
                // Lookup order is id plus subindex against the conversation rule first. Next comes
                // the id alone against VariableId when it does not contain "TI". Otherwise the id
                // is compared with DeviceParameter.Parameter.
                if (!string.IsNullOrEmpty(variableId) && !string.IsNullOrEmpty(subIndex))
                {
                    result = deviceParamterDtos.Find(x =>
                        x.ConversationRule.VariableId.Equals(variableId) && x.ConversationRule.SubIndex ==
                        int.Parse(subIndex));
                }
                else if (!variableId.Contains("TI"))
                {
                    result = deviceParamterDtos.Find(x => x.ConversationRule.VariableId.Equals(variableId));
                }
                else
                {
                    result = deviceParamterDtos.Find(x => x.DeviceParameter.Parameter.Equals(variableId));
                }

                // If no entry matched, result is null, and the command keeps variableId as its
                // name and id so that GetValuesForParameters can resolve it later.
                commands.Add(GetConfigurationCommand(result, indexOfStep, isExecutable, variableId));
            });
            return commands;
        }

        /// <summary>
        /// Accepts a null entry, which commands without a device parameter need; in that case the
        /// id falls back to parameterName.
        /// </summary>
        protected BaseConfigurationCommand GetConfigurationCommand(DeviceParameterEditEntryDto deviceParameter, int indexOfStep, bool isExecutable, string parameterName = "")
        {
            var retVal = new ConfigurationCommand<SingleValueCommandType<object>>();
            var commandType = new SingleValueCommandType<object>
            {
                ConfigurationStepId = indexOfStep,
                DeviceParameterDto = deviceParameter,
                IsExecutable = isExecutable,
                CommandName = parameterName //Used for resolving the value for commands that do not have any deviceparameterDto
            };

            retVal.CommandType = commandType;

            retVal.id = deviceParameter != null ? deviceParameter.Name : parameterName; //In case of commands which do not have deviceparameterDto, we use parametername as ID

            return retVal;

        }

    }

}
