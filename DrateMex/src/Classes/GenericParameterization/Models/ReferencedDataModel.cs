/*
 * The value side of a template parameter: which IODD parameter it stands for (ParameterName is
 * the IODD parameter id, ParameterId its variable id, Index its IO-Link index), the entry the IODD
 * library returned for it, and the user's edit. CurrentValue is the value read from the device,
 * NewValue the edit; the parameter is dirty while an edit differs from it. Changing NewValue raises
 * ParameterValueChanged. PerformValidation checks the value against the template's rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DrateMex.Classes.GenericParameterization.Models.JSONTemplate;
using DrateMex.Classes.Utility;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using DrateMex.Services.ValidationRuleParser;
using Newtonsoft.Json;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace DrateMex.Classes.GenericParameterization.Models
{
    public class ReferencedDataModel : INotifyPropertyChanged, ICloneable
    {
        private string _newValue;
        private string _processValue;
        private bool _isHandlerUpdatingValue;
        private bool _hasValidationError;
        private string _errorMessage;
        private DeviceParameterEditEntryDto _deviceParameterDto;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ParameterValueChanged;

        [JsonProperty("parameterId")]
        public string ParameterId { get; set; }

        [JsonProperty("parameterName")]
        public string ParameterName { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("getValueFromSensor")]
        public bool GetValueFromSensor { get; set; }

        [JsonProperty("getValueFromIodd")]
        public bool GetValueFromIodd { get; set; }

        [JsonProperty("showInIdentificationOverviewTile")]
        public bool ShowInIdentificationOverviewTile { get; set; }

        [JsonProperty("isButton")]
        public bool IsButton { get; set; }

        [JsonProperty("buttonValue")]
        public string ButtonValue { get; set; }

        [JsonProperty("validationRules")]
        public List<ValidationRule> ValidationRules { get; set; }

        [JsonIgnore]
        public DeviceParameterEditEntryDto DeviceParameterDto
        {
            get => _deviceParameterDto;
            set
            {
                _deviceParameterDto = value;
                RaisePropertyChange(nameof(DeviceParameterDto));
            }
        }

        [JsonIgnore]
        public string CurrentValue => DeviceParameterDto?.DeviceParameter?.Value;

        [JsonIgnore]
        public string NewValue
        {
            get => _newValue;
            set
            {
                if (_newValue == value)
                    return;

                string oldValue = _newValue;
                _newValue = value;
                RaisePropertyChange(nameof(NewValue));
                RaisePropertyChange(nameof(IsDirty));
                ParameterValueChanged?.Invoke(this, new ParameterValueChangedEventArgs(DeviceParameterDto?.DeviceParameter?.Parameter, value, oldValue));
            }
        }

        [JsonIgnore]
        public bool IsDirty => NewValue != null && NewValue != CurrentValue;

        /// <summary>
        /// The device value held while DeviceParameter.Value carries the edit for a write.
        /// </summary>
        [JsonIgnore]
        public string TempValue { get; set; }

        [JsonIgnore]
        public string ProcessValue
        {
            get => _processValue;
            set
            {
                _processValue = value;
                RaisePropertyChange(nameof(ProcessValue));
            }
        }

        [JsonIgnore]
        public bool IsHandlerUpdatingValue
        {
            get => _isHandlerUpdatingValue;
            set
            {
                _isHandlerUpdatingValue = value;
                RaisePropertyChange(nameof(IsHandlerUpdatingValue));
            }
        }

        [JsonIgnore]
        public bool IsButtonTapped { get; set; }

        [JsonIgnore]
        public ICommand SystemCommand { get; set; }

        [JsonIgnore]
        public ReferencedDataModel Instance => this;

        [JsonIgnore]
        public int ConfigurationStepId { get; set; }

        [JsonIgnore]
        public string ParameterMenuId { get; set; }

        [JsonIgnore]
        public bool HasValidationError
        {
            get => _hasValidationError;
            private set
            {
                _hasValidationError = value;
                RaisePropertyChange(nameof(HasValidationError));
            }
        }

        [JsonIgnore]
        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                _errorMessage = value;
                RaisePropertyChange(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Validates the edit (or, without one, the device value) against ValidationRules, whose
        /// [ref#...] placeholders name the template's referenced parameters. A value the rules cannot
        /// be evaluated with counts as breaking them all. Returns true when a rule is broken.
        /// </summary>
        public bool PerformValidation(ParameterValueChangedEventArgs eventArgs)
        {
            List<ValidationRule> violatedRules = null;
            if (ValidationRules != null && ValidationRules.Count > 0)
            {
                var referencedParameters = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDeviceDto()?.ReferencedParameters ?? new List<ParameterDto>();
                try
                {
                    violatedRules = ServiceProvider.Resolve<IValidationRuleParserService>()
                        .IsValueValid(NewValue ?? CurrentValue, ValidationRules, referencedParameters).Item2;
                }
                catch (Exception)
                {
                    violatedRules = ValidationRules;
                }
            }

            ErrorMessage = violatedRules == null ? string.Empty : string.Join(Environment.NewLine, violatedRules.Select(x => x.ErrorMessage));
            HasValidationError = violatedRules != null;
            return HasValidationError;
        }

        /// <summary>
        /// With no name, tells bindings that every property may have changed.
        /// </summary>
        public void RaisePropertyChange(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A copy without the original's listeners.
        /// </summary>
        public object Clone()
        {
            var clone = (ReferencedDataModel)MemberwiseClone();
            clone.PropertyChanged = null;
            clone.ParameterValueChanged = null;
            return clone;
        }
    }
}
