/*
 * Models one configuration step bound to the UI, holding its commands, editable parameters and
 * generic parameter DTOs and raising PropertyChanged so bound views refresh. The ID setter stores
 * the given name joined by '#' to the number of steps the shared ParameterConfigurationSingleton
 * holds at that moment. The getters split that string back apart: the part after '#' is the index
 * and the part before it is the name. Unsaved changes can be read from the commands, from the
 * parameter entries, or from an IsDirty flag set directly.
 */
using DrateMex.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public class ConfigurationStep : INotifyPropertyChanged
    {
        #region Fields

        string _id;
        string menuName;
        List<BaseConfigurationCommand> configurationCommands = new List<BaseConfigurationCommand>();
        List<CustomDeviceParameterEditEntryDto> parameters = new List<CustomDeviceParameterEditEntryDto>();
        List<GenericParameterization.Models.ParameterDto> parameterDtos = new List<GenericParameterization.Models.ParameterDto>();
        bool isDirty = false;
        Command<object> clickedCommand;
        #endregion

        #region Object
        /// <summary>
        /// Reading ID returns only the index part, while setting it stores the composite
        /// name#count.
        /// </summary>
        public string ID
        {
            get { return GetId(); }
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal))
                    return;
                // Example: with 3 steps already in the singleton, setting ID to "Zero" stores
                // "Zero#3", so ID and IndexOfCommandStep read 3 and GetNamedId returns "Zero". The
                // name must not contain '#', or the split picks the wrong part.
                _id = GenerateId(value);
                // IndexOfCommandStep is derived from the ID, so its change is announced too.
                RaisePropertyChanged(nameof(this.IndexOfCommandStep));
                RaisePropertyChanged(nameof(ID));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Method

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Properties

        public string MenuName
        {
            get { return menuName; }
            set
            {
                if (string.Equals(menuName, value, StringComparison.Ordinal))
                    return;
                menuName = value;
                RaisePropertyChanged(nameof(this.MenuName));
            }
        }
        public int IndexOfCommandStep
        {
            get
            {
                // With no ID set, the index part is 999.
                return int.Parse(GetId());
            }
        }
        public bool ContainsDirtyChange
        {
            get
            {
                foreach (BaseConfigurationCommand command in ConfigurationCommands)
                {
                    // Each command is cast to a single-value command type. Any dirty command makes
                    // the step dirty, and an empty list gives false.
                    if (((ConfigurationCommand<CommandTypes.SingleValueCommandType<object>>)(object)command).CommandType.IsDirty)
                        return true;
                }
                return false;
            }
        }
        public bool HasChanges
        {
            get
            {
                foreach (CustomDeviceParameterEditEntryDto param in this.Parameters)
                {
                    // True as soon as one parameter entry is dirty, and false for an empty list.
                    if (param.IsDirty)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Indicates whether there is change in the configuration step and reflects on the User interface regardless of the device command responses.
        /// </summary>
        public bool IsDirty
        {
            set
            {
                // Independent of ContainsDirtyChange and HasChanges, and assigning the current
                // value raises nothing.
                if (this.isDirty == value)
                    return;

                this.isDirty = value;
                RaisePropertyChanged(nameof(this.IsDirty));
            }
            get
            {
                return this.isDirty;
            }
        }
        public List<BaseConfigurationCommand> ConfigurationCommands
        {
            get
            {
                return configurationCommands;
            }
            set
            {
                // Compares references, so editing items in the same list raises nothing;
                // ContainsDirtyChange is re-announced only when a different list is assigned.
                if (object.Equals(this.ConfigurationCommands, value))
                    return;
                configurationCommands = value;
                RaisePropertyChanged(nameof(this.ContainsDirtyChange));
                RaisePropertyChanged(nameof(this.ConfigurationCommands));
            }
        }

        public List<CustomDeviceParameterEditEntryDto> Parameters
        {
            get { return parameters; }
            set
            {
                // Same reference comparison as ConfigurationCommands, so HasChanges is
                // re-announced only when a new list is assigned.
                if (object.Equals(this.Parameters, value))
                    return;
                parameters = value;
                RaisePropertyChanged(nameof(this.HasChanges));
                RaisePropertyChanged(nameof(this.Parameters));
            }
        }

        public List<GenericParameterization.Models.ParameterDto> ParameterDtos
        {
            get { return parameterDtos; }
            set
            {
                if (object.Equals(this.ParameterDtos, value))
                    return;
                parameterDtos = value;
                RaisePropertyChanged(nameof(this.ParameterDtos));
            }
        }
        public Command<object> OnClickedCommand
        {
            get
            {
                return clickedCommand;
            }
            set
            {
                if (object.Equals(this.OnClickedCommand, value))
                    return;
                clickedCommand = value;
                RaisePropertyChanged(nameof(this.OnClickedCommand));
            }
        }

        private string GenerateId(string value)
        {
            // Both branches yield Count, so the suffix is the current step count, which is 0
            // before any step exists.
            return (value + '#' + (ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count > 0 ? ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count : 0));
        }
        private string GetId()
        {
            // Takes the text after the first '#', or 999 when no ID has been set.
            if (!string.IsNullOrEmpty(_id))
                return _id.Split('#')[1];
            return 999.ToString();
        }

        public string GetNamedId()
        {
            // Takes the name before the first '#', and also returns 999 when no ID has been set.
            if (!string.IsNullOrEmpty(_id))
                return _id.Split('#')[0];
            return 999.ToString();
        }
        #endregion



    }
}
