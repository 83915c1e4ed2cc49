/*
 * Turns configuration commands into display rows for a diagnosis page. Subclasses supply each
 * row's name and build the rows through GenerateDiagnosesValues. The helpers here give a row its
 * id, which is the command's position in the command list, and its value text, which is the
 * command's current value plus its unit. Device-status codes are mapped to readable words before
 * the unit is appended. The Diagnoses collection and each Diagnosis property call
 * RaisePropertyChanged only when the new value differs from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Controls;

namespace DrateMex.POC_Area.PageModels
{
    public abstract class DiagnosisBasePageModel : BasePageModel
    {
        public delegate void UpdateDiagnosisValue();

        private ObservableCollection<Diagnosis> _diagnosis;

        protected abstract string GetDiagnosisParameterName(ConfigurationCommand<SingleValueCommandType<object>> configurationCommand);
        protected abstract void GenerateDiagnosesValues();


        public ObservableCollection<Diagnosis> Diagnoses
        {
            get => _diagnosis;
            set
            {
                // This compares the collection by reference, so assigning the same instance raises
                // nothing, while a new instance with the same contents still does.
                if (Equals(Diagnoses, value))
                    return;

                _diagnosis = value;
                RaisePropertyChanged();
            }
        }

        protected int GetCommandIDForDiagnosisParameter(ConfigurationCommand<SingleValueCommandType<object>> command, List<BaseConfigurationCommand> commands)
        {
            // The id is the command's index in the list, so ids shift if the list is reordered,
            // and a command that is not in the list yields -1.
            return commands.IndexOf(command);
        }

        protected string GetDiagnosisParameterValue(ConfigurationCommand<SingleValueCommandType<object>> configurationCommand)
        {
            var parameter = configurationCommand.CommandType.CurrentValue.ToString();

            // Only the device-status variable has its numeric code translated; for example, a
            // current value of "3 " is trimmed to "3" and becomes "Functional check".
            if(configurationCommand.CommandType.DeviceParameterDto.ConversationRule.VariableId.Equals("V_DeviceStatus"))
            {
                parameter = GetDeviceStatus(parameter.Trim());
            }
            // The unit is always appended after a space, including after a translated status text.
            parameter = parameter + " " + configurationCommand.CommandType.DeviceParameterDto.Unit;

            return parameter;
        }

        protected Diagnosis GetDiagnosisElement(int id, string name, string value)
        {
            return new Diagnosis() { CommandId = id, DiagnosisName = name, DiagnosisValue = value };
        }

        /// <summary>
        /// Codes other than 0 to 4 are returned unchanged, though already trimmed by the caller.
        /// </summary>
        private string GetDeviceStatus(string value)
        {
            switch (value)
            {
                case "0":
                    return "OK";
                case "1":
                    return "Maintenance required";
                case "2":
                    return "Out of specification";
                case "3":
                    return "Functional check";
                case "4":
                    return "Failure";
                default:
                    return value;
            }
        }
    }

    public class Diagnosis : BasePageModel
    {
        private int _commandId;
        private string _diagnosisName;
        private string _diagnosisValue;
        private ConfigurationCommand<SingleValueCommandType<int>> _command;

        public int CommandId
        {
            get => _commandId;
            set
            {
                if (_commandId == value)
                    return;

                _commandId = value;
                RaisePropertyChanged();
            }
        }

        public string DiagnosisName
        {
            get => _diagnosisName;
            set
            {
                if (string.Equals(_diagnosisName, value, StringComparison.Ordinal))
                    return;

                _diagnosisName = value;
                RaisePropertyChanged();
            }
        }

        public string DiagnosisValue
        {
            // A null or empty value reads as "..." so the row still shows a placeholder, while the
            // setter compares against the stored field rather than this placeholder.
            get => !string.IsNullOrEmpty(_diagnosisValue) ? _diagnosisValue : "...";
            set
            {
                if (string.Equals(_diagnosisValue, value, StringComparison.Ordinal))
                    return;

                _diagnosisValue = value;
                RaisePropertyChanged();
            }
        }

        public ConfigurationCommand<SingleValueCommandType<int>> Command
        {
            get => _command;
            set
            {
                if (Equals(Command, value))
                    return;

                _command = value;
                RaisePropertyChanged();
            }
        }
    }
}
