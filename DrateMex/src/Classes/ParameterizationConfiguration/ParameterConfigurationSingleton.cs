/*
 * Holds the configuration steps shared by the parameterization screens, a set of static
 * process-value fields, and the logic that turns edited values into exchange DTOs for writing to a
 * device. GetInstance resolves the object registered with ServiceProvider, and the helper class
 * fills its ConfigurationSteps with steps and commands. ResetValues and ResetParameterValues put
 * dirty entries back to their stored values, and DeInitSingleton empties the steps, the parameter
 * provider caches and the ProcessValuesReaderWriter lists. The three Get…Dtos methods build a list
 * of tapped buttons and dirty parameters, add every entry that shares a ParamIndex, and pass that
 * list to GetRawDataForParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Models;
using DrateMex.Services;
using DrateMex.Services.GenericParameters;
using DrateMex.Services.TemplateParameters;
using DeviceProcessValueDto = zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public class ParameterConfigurationSingleton : IParameterConfigurationSingleton
    {
        /// <summary>
        /// Overwritten on every GetInstance call rather than read back, so it holds whatever the
        /// last resolve produced.
        /// </summary>
        private static ParameterConfigurationSingleton _instance;

        /// <summary>
        /// The list object itself never changes; steps are appended by SetConfigurationSteps and
        /// removed only by DeInitSingleton.
        /// </summary>
        public List<ConfigurationStep> ConfigurationSteps { get; } = new List<ConfigurationStep>();

        public static float CurrentProcessValue { get; set; }

        /// <summary>
        /// Static, so the value is shared by every instance, whether it came from ServiceProvider
        /// or was created as a fallback.
        /// </summary>
        public static List<DeviceProcessValueDto> TCCCurrentProcessValue { get; set; }


        public static List<DeviceProcessValueDto> TNCurrentProcessValue { get; set; }

        public static string TCCCurrentUnit { get; set; }

        public static string TCCPassedUnit { get; set; }

        public static bool IsPVRequiredInParameter { get; set; }

        public static ParameterConfigurationSingleton GetInstance()
        {
            // Resolving on every call means the registered object is always preferred; the
            // fallback instance built below is not registered, so each later call that also
            // resolves null creates another empty instance.
            _instance = (ParameterConfigurationSingleton)ServiceProvider.Resolve<IParameterConfigurationSingleton>();
            if (_instance == null)
            {
                _instance = new ParameterConfigurationSingleton();
            }
            return _instance;
        }

        public ParameterConfigurationSingleton()
        {

        }

        /// <summary>
        /// Only steps flagged with a dirty change are visited; inside them every command is
        /// expected to be a ConfigurationCommand&lt;SingleValueCommandType&lt;object&gt;&gt;,
        /// because the as-cast result is used without a null check.
        /// </summary>
        public void ResetValues()
        {
            foreach (var configurationStep in ConfigurationSteps)
            {
                if (configurationStep.ContainsDirtyChange)
                {
                    foreach (var command in configurationStep.ConfigurationCommands)
                    {
                        var parameterCommand = command as ConfigurationCommand<SingleValueCommandType<object>>;
                        if (parameterCommand.CommandType.IsDirty)
                        {

                            // Copying CurrentValue into NewValue discards the user's edit, so the
                            // command reads as unchanged again.
                            parameterCommand.CommandType.NewValue = parameterCommand.CommandType.CurrentValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After this runs ConfigurationSteps is empty, which lets SetConfigurationSteps build a
        /// new set on the next setup.
        /// </summary>
        public void DeInitSingleton()
        {
            if (ConfigurationSteps.Count > 0)
            {
                ConfigurationSteps.Clear();
            }
            IGenericParametersProvider genericParameterProvider = ServiceProvider.Resolve<IGenericParametersProvider>();
            // The providers are resolved here and may be absent, so Clean is called only when one
            // is registered.
            genericParameterProvider?.Clean();
            ITemplateParametersProvider templateParameterProvider = ServiceProvider.Resolve<ITemplateParametersProvider>();
            templateParameterProvider?.Clean();

            ProcessValuesReaderWriter.Instance.DeviceParameterEdits?.Clear();
            ProcessValuesReaderWriter.Instance.DeviceParameters?.Clear();
        }

        /// <summary>
        /// Works on the Parameters list of steps with changes, unlike ResetValues, which works on
        /// commands; a dirty entry's NewValue is set back to the value held in its DeviceParameter.
        /// </summary>
        public void ResetParameterValues()
        {
            foreach (var configurationStep in ConfigurationSteps)
            {
                if (configurationStep.HasChanges)
                {
                    foreach (var parameter in configurationStep.Parameters)
                    {
                        if (parameter.IsDirty)
                        {
                            parameter.NewValue = parameter.DeviceParameterDto.DeviceParameter.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every parameter of every step is flattened into one list so that entries from different
        /// steps can be matched by ParamIndex. If nothing is dirty or tapped, the service is never
        /// called and an empty list comes back.
        /// </summary>
        public List<DeviceParameterExchangeDto> GetParameterExchangeDtos(string vendorId, string deviceId, string productId)
        {
            var parameters = new List<CustomDeviceParameterEditEntryDto>();
            var dirtyParams = new List<DeviceParameterDto>();
            List<DeviceParameterExchangeDto> exchangeDtos = new List<DeviceParameterExchangeDto>();

            foreach (var configurationStep in ConfigurationSteps)
            {
                foreach (var parameter in configurationStep.Parameters)
                {
                    parameters.Add(parameter);
                }
            }
            foreach (var parameter in parameters)
            {
                // A plain button, one that is not a combobox, carries no edited value: it is sent
                // only when tapped and is otherwise skipped.
                if (parameter.DeviceParameterDto.isButton() && !parameter.DeviceParameterDto.isCombobox())
                {

                    if (parameter.IsButtonTapped)
                    {
                        dirtyParams.Add(parameter.DeviceParameterDto.DeviceParameter);
                    }

                    continue;
                }


                if (parameter.IsDirty)
                {

                    // NewValue is written into the device parameter before the read-only check, so
                    // even a read-only entry keeps the edited value locally, although it is never
                    // queued for sending.
                    parameter.DeviceParameterDto.DeviceParameter.Value = parameter.NewValue;

                    if (!parameter.DeviceParameterDto.DeviceParameter.isReadOnly())
                    {
                        // Every entry with the same ParamIndex is sent along, including this one.
                        // For example, if one record has subindices 1 and 2 and only subindex 2 is
                        // edited, both are sent. The Contains check stops an entry reached from
                        // two dirty siblings from being added twice.
                        var relatedParameters = parameters.FindAll(x =>
                            x.DeviceParameterDto.DeviceParameter.ParamIndex == parameter.DeviceParameterDto
                                .DeviceParameter.ParamIndex);
                        foreach (var relatedParameter in relatedParameters)
                        {
                            if (!dirtyParams.Contains(relatedParameter.DeviceParameterDto.DeviceParameter))
                            {
                                dirtyParams.Add(relatedParameter.DeviceParameterDto.DeviceParameter);
                            }
                        }
                    }


                }
            }
            exchangeDtos = new List<DeviceParameterExchangeDto>();
            if (dirtyParams.Count > 0)
            {
                exchangeDtos = IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetRawDataForParameters(dirtyParams,
                    vendorId, deviceId, productId);
            }

            return exchangeDtos;
        }

        /// <summary>
        /// Same idea as GetParameterExchangeDtos, but built from ConfigurationCommands. The direct
        /// cast throws if any command is of another type, and commands without a DeviceParameterDto
        /// are ignored.
        /// </summary>
        public List<DeviceParameterExchangeDto> GetExchangeDtos(string vendorId, string deviceId, string productId)
        {
            var commands = new List<ConfigurationCommand<SingleValueCommandType<object>>>();
            var dirtyParameters = new List<DeviceParameterDto>();
            foreach (var configurationStep in ConfigurationSteps)
            {
                foreach (var configurationCommand in configurationStep.ConfigurationCommands)
                {
                    commands.Add((ConfigurationCommand<SingleValueCommandType<object>>)configurationCommand);
                }
            }
            foreach (var parameter in commands)
            {
                if (parameter.CommandType.DeviceParameterDto != null)
                {
                    // Here any button, combobox or not, is sent only when tapped and is never
                    // passed through value handling.
                    if (parameter.CommandType.DeviceParameterDto.isButton())
                    {

                        if (parameter.CommandType.IsButtonTapped)
                        {
                            dirtyParameters.Add(parameter.CommandType.DeviceParameterDto.DeviceParameter);
                        }

                        continue;
                    }
                    if (parameter.CommandType.IsDirty)
                    {
                        

                        if (!parameter.CommandType.DeviceParameterDto.DeviceParameter.isReadOnly())
                        {


                            // Commands without a DeviceParameterDto give null on the left, so they
                            // do not match the current command's index.
                            var siblings = commands.FindAll(x =>
                                x.CommandType.DeviceParameterDto?.DeviceParameter.ParamIndex ==
                                parameter.CommandType.DeviceParameterDto?.DeviceParameter.ParamIndex);


                            foreach (var sibling in siblings)
                            {
                                // The value of each sibling is set from its own NewValue, so
                                // siblings that were not edited send the value they were prefilled
                                // with.
                                DeviceParameterDto param = sibling.CommandType.DeviceParameterDto.DeviceParameter;

                                if (!dirtyParameters.Contains(param))
                                {
                                    // For an editable combo, a NewValue that equals one of the
                                    // combobox keys is sent exactly as it is. Any other typed
                                    // value is first passed through GetNormalizedParameterValue,
                                    // which is also always used for non-combo parameters.
                                    if (sibling.CommandType.DeviceParameterDto.EditAndCombo)
                                    {
                                        var temp = sibling.CommandType.DeviceParameterDto.Combo.ComboboxStringEntryList.Find(x => x.Key.Equals(sibling.CommandType.NewValue));
                                        if (temp == null)
                                        {
                                            param.Value =
                                                Util.GetNormalizedParameterValue(sibling.CommandType.DeviceParameterDto,
                                                    sibling.CommandType.NewValue);
                                        }
                                        else
                                        {
                                            param.Value = sibling.CommandType.NewValue;
                                        }
                                    }
                                    else
                                    {
                                        param.Value = Util.GetNormalizedParameterValue(sibling.CommandType.DeviceParameterDto, sibling.CommandType.NewValue);


                                    }
                                    dirtyParameters.Add(param);
                                }


                            }
                        }




                    }

                }


            }
            List<DeviceParameterExchangeDto> exchangeDtos = new List<DeviceParameterExchangeDto>();
            if (dirtyParameters.Count > 0)
            {
                exchangeDtos = IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetRawDataForParameters(dirtyParameters,
                    vendorId, deviceId, productId);
            }

            return exchangeDtos;
        }

        /// <summary>
        /// Gathers parameters from the template device DTO: referenced parameters first, then
        /// non-label menu and simulation-menu parameters that have no ReferenceParameter. Passing
        /// includeNonDirtyParameters sends every non-button parameter, not just the edited ones.
        /// </summary>
        public List<DeviceParameterExchangeDto> GetParameterExchangeDtosForJSOnBuilder(string vendorId, string deviceId, string productId , bool includeNonDirtyParameters = false)
        {
            var parameters = new List<ParameterDto>();
            var dirtyParams = new List<DeviceParameterDto>();
            ITemplateParametersProvider templateProvider = ServiceProvider.Resolve<ITemplateParametersProvider>();
            foreach (var parameter in templateProvider?.GetDeviceDto()?.ReferencedParameters)
            {
                parameters.Add(parameter);
            }

            foreach (ParameterMenuDto subMenu in templateProvider?.GetDeviceDto()?.ParametersMenuDtos)
            {
                if (subMenu.ParameterDtos != null)
                {
                    foreach (ParameterDto param in subMenu.ParameterDtos)
                    {
                        if (!param.IsLabel && (param.ReferenceParameter == null || param.ReferenceParameter.Equals("")))
                        {
                            parameters.Add(param);
                        }
                    }
                }
            }
            // The simulation menu is read only when the device DTO reports HasSimulationMode.
            if (templateProvider?.GetDeviceDto().HasSimulationMode ?? false)
            {
                foreach (var parameter in templateProvider?.GetDeviceDto().SimulationMenu.ParameterDtos)
                {
                    if (!parameter.IsLabel && (parameter.ReferenceParameter == null || parameter.ReferenceParameter.Equals("")))
                    {
                        parameters.Add(parameter);
                    }
                }
            }
            foreach (var parameter in parameters)
            {
                // Labels and entries with no bound data model or device parameter have nothing to
                // send.
                if (parameter.IsLabel || parameter.ReferencedDataModel == null || parameter.ReferencedDataModel.DeviceParameterDto == null)
                    continue;

                if (parameter.ReferencedDataModel.DeviceParameterDto.isButton())
                {
                    if (parameter.ReferencedDataModel.IsButtonTapped)
                    {
                        // A tapped button is sent with its DefaultValue as the payload; an
                        // untapped one is skipped.
                        parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Value = parameter.ReferencedDataModel.DeviceParameterDto.DefaultValue;
                        dirtyParams.Add(parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter);

                    }
                    continue;
                }

                if (parameter.ReferencedDataModel.IsDirty || includeNonDirtyParameters)
                {
                    //We keep the current value as temp value.
                    parameter.ReferencedDataModel.TempValue = parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Value;
                    // The device parameter now holds the value to send, and TempValue keeps the
                    // earlier value so a caller can restore it.
                    parameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter.Value = parameter.ReferencedDataModel.NewValue;

                    // The null-conditional chain lets entries without a data model or DTO be
                    // passed over while searching for entries with the same ParamIndex.
                    var relatedParameters = parameters.FindAll(x =>
                        x.ReferencedDataModel?.DeviceParameterDto?.DeviceParameter.ParamIndex == parameter.ReferencedDataModel.DeviceParameterDto
                            .DeviceParameter.ParamIndex);
                    foreach (var relatedParameter in relatedParameters)
                    {
                        if (!dirtyParams.Contains(relatedParameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter))
                        {
                            dirtyParams.Add(relatedParameter.ReferencedDataModel.DeviceParameterDto.DeviceParameter);
                        }
                    }

                }
            }

            // Record items the template does not show go along with the values read from the device (else they are written as 0).
            foreach (var read in templateProvider?.GetDeviceParametersDtos() ?? new List<DeviceParameterDto>())
            {
                // Fills the gaps only in records that already have something queued. For example,
                // if only index 60 subindex 1 is queued and the device read list has 60/1 and
                // 60/2, then 60/2 is added with its read value, 60/1 is left alone, and indexes
                // with nothing queued get nothing.
                if (dirtyParams.Any(x => x.ParamIndex == read.ParamIndex) && !dirtyParams.Any(x => x.ParamIndex == read.ParamIndex && x.ParamSubIndex == read.ParamSubIndex))
                {
                    dirtyParams.Add(read);
                }
            }

            List<DeviceParameterExchangeDto> exchangeDtos = new List<DeviceParameterExchangeDto>();
            if (dirtyParams.Count > 0)
            {
                // Called only when something is queued; otherwise the empty list above is
                // returned.
                exchangeDtos = IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetRawDataForParameters(dirtyParams,
                    vendorId, deviceId, productId);
            }

            return exchangeDtos;
        }


    }
}
