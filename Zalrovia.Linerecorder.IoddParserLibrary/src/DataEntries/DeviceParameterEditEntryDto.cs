using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {

    /// <summary>
    /// device parameter that is editable.
    /// the supplied value is the human readable one that is available 
    /// after applying unitConstant, export Scale factor, offset and display format
    /// </summary>
    /// <seealso cref="System.ICloneable" />
    public class DeviceParameterEditEntryDto : ICloneable {

        /// <summary>
        /// Gets or sets the device parameter.
        /// </summary>
        /// <value>
        /// The device parameter.
        /// </value>
        public DeviceParameterDto DeviceParameter { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public String Name { get; set; }

        /// <summary>
        /// text description displayed in Device Menu
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// available value
        /// </summary>
        public String Value { get; set; }

        /// <summary>
        /// Gets or sets the combo.
        /// </summary>
        /// <value>
        /// The combo.
        /// </value>
        public ComboboxStringListDto Combo { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [edit and combo].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [edit and combo]; otherwise, <c>false</c>.
        /// </value>
        public bool EditAndCombo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [read only].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [read only]; otherwise, <c>false</c>.
        /// </value>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the display format.
        /// </summary>
        /// <value>
        /// The display format.
        /// </value>
        public string DisplayFormat { get; set; }

        /// <summary>
        /// Gets or sets the conversation rule.
        /// </summary>
        /// <value>
        /// The conversation rule.
        /// </value>
        public DeviceParameterConversationRuleDto ConversationRule { get; set; }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public double? MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        public double? MinValue { get; set; }

        /// <summary>
        /// Gets or sets the minimum value format.
        /// </summary>
        /// <value>
        /// The minimum value format.
        /// </value>
        public string MinValueFormat { get; set; }

        /// <summary>
        /// Gets or sets the maximum value format.
        /// </summary>
        /// <value>
        /// The maximum value format.
        /// </value>
        public string MaxValueFormat { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>
        /// The default value.
        /// </value>
        public string DefaultValue { get; set; }

        /// <summary>
        /// displayed at GUI on error
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// this parameter is only set if menu conditions are met
        /// </summary>
        public bool Conditional { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceParameterEditEntryDto"/> class.
        /// </summary>
        /// <param name="bean">The bean.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="editAndCombo">if set to <c>true</c> [edit and combo].</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="conversationRule">The conversation rule.</param>
        /// <param name="displayFormat">The display format.</param>
        /// <param name="description">The description.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="minValueFormat">The minimum value format.</param>
        /// <param name="maxValueFormat">The maximum value format.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="conditional">if set to <c>true</c> [conditional].</param>
        public DeviceParameterEditEntryDto(DeviceParameterDto bean, String name, String value,
            string unit, bool editAndCombo, bool readOnly,
            DeviceParameterConversationRuleDto conversationRule, string displayFormat, string description,
            double? minValue, double? maxValue, string minValueFormat, string maxValueFormat, string defaultValue,
            Boolean conditional) {
            DeviceParameter = bean;
            this.Name = name;
            this.Value = value;
            Combo = null;
            Unit = unit;
            EditAndCombo = editAndCombo;
            ReadOnly = readOnly;
            DisplayFormat = displayFormat;
            ConversationRule = conversationRule;
            Description = description;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.MinValueFormat = minValueFormat;
            if (!string.IsNullOrEmpty(MinValueFormat) && !string.IsNullOrEmpty(unit)) {
                MinValueFormat += " " + unit;
            }
            MaxValueFormat = maxValueFormat;
            if (!string.IsNullOrEmpty(MaxValueFormat) && !string.IsNullOrEmpty(unit)) {
                MaxValueFormat += " " + unit;
            }
            this.DefaultValue = defaultValue;
            this.Conditional = conditional;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceParameterEditEntryDto"/> class.
        /// </summary>
        public DeviceParameterEditEntryDto() {
        }

        /// <summary>
        /// returns valid range content from Min- and MaxValue if both are set, else null
        /// </summary>
        /// <returns></returns>
        public string getDescriptionContent() {
            if (MinValue != null) {
                if (MaxValue != null) {
                    //add value range text to Format description string
                    return MinValueFormat + ((!string.IsNullOrEmpty(Unit) && (MinValueFormat == null || !MinValueFormat.EndsWith(" " + Unit))) ? " "+Unit : "") + " ... " 
                        + MaxValueFormat + ((!string.IsNullOrEmpty(Unit) && (MaxValueFormat == null || !MaxValueFormat.EndsWith(" " + Unit))) ? " " + Unit : "");
                }
            }
            return null;
        }

        /// <summary>
        /// returns if device parameter has combobox data.
        /// </summary>
        /// <returns>true, if combobox data</returns>
        public Boolean isCombobox() {
            try {
                return (Combo.getSize() > 0);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>returns, if editEntry is a Button</returns>
        public bool isButton() {
            if (DisplayFormat == null && ConversationRule != null) {
                return ConversationRule.Button;
            }
            else if (DisplayFormat != null) {
                return "Button".Equals(DisplayFormat);
            }
            else if (DeviceParameter.isWriteOnly() && Combo != null && Combo.getSize() > 1) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// sets a editEntry to Button display format 
        /// (used by process data Out signal)
        /// </summary>
        public void setAsButton() {
            DisplayFormat = "Button";
        }

        /// <summary>
        /// returns, if the given edit entry is the same as this object.
        /// </summary>
        /// <param name="ee"></param>
        /// <returns></returns>
        public bool isEqual(DeviceParameterEditEntryDto ee) {
            return isEqual(ee.DeviceParameter);
        }

        /// <summary>
        /// returns, if the given device parameter is the same as inside this editEntry.
        /// </summary>
        /// <param name="pb"></param>
        /// <returns></returns>
        public bool isEqual(DeviceParameterDto pb) {
            return DeviceParameter.isEqual(pb);
        }

        /// <summary>
        /// sets the parameter as readonly
        /// </summary>
        public void SetReadOnly() {
            ReadOnly = true;
            DeviceParameter.SetReadOnly();
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone() {
            return MemberwiseClone();
        }

        /// <summary>
        /// returns a boolean that indicates if the the EditEntry is not string/OctetString
        /// and the value is null or empty
        /// </summary>
        /// <returns></returns>
        public bool IsInvalidEmptyValue() {
            return !DeviceParameter.IsKindOfDatatypeString() && string.IsNullOrEmpty(Value);
        }

        /// <summary>
        /// returns a boolean if the parameter is read only and has no value
        /// </summary>
        /// <returns></returns>
        public bool IsReadOnlyEmptyValue() {
            return ReadOnly && string.IsNullOrEmpty(Value);
        }

        /// <summary>
        /// Compares object with another of same class
        /// </summary>
        /// <param name="pObjectCompareDto"></param>
        /// <param name="pCompareDto"></param>
        internal void CompareObject(Zalrovia.Linerecorder.IoddParserLibrary.IoddServices.ObjectCompareDto pObjectCompareDto,
            DeviceParameterEditEntryDto pCompareDto) {
            pObjectCompareDto.compareEqual = true;

            if (pCompareDto == null) {
                pObjectCompareDto.compareEqual = false;

                pObjectCompareDto.checkElement(
                    "Name",
                    Name,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Description",
                    Description,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Value",
                    Value,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Unit",
                    Unit,
                    null
                );
                pObjectCompareDto.checkElement(
                    "EditAndCombo",
                    EditAndCombo,
                    null
                );
                pObjectCompareDto.checkElement(
                    "ReadOnly",
                    ReadOnly,
                    null
                );
                pObjectCompareDto.checkElement(
                    "DisplayFormat",
                    DisplayFormat,
                    null
                );
                pObjectCompareDto.checkElement(
                    "MaxValue",
                    MaxValue,
                    null
                );
                pObjectCompareDto.checkElement(
                    "MinValue",
                    MinValue,
                    null
                );
                pObjectCompareDto.checkElement(
                    "MinValueFormat",
                    MinValueFormat,
                    null
                );
                pObjectCompareDto.checkElement(
                    "MaxValueFormat",
                    MaxValueFormat,
                    null
                );
                pObjectCompareDto.checkElement(
                    "DefaultValue",
                    DefaultValue,
                    null
                );
                pObjectCompareDto.checkElement(
                    "ErrorText",
                    ErrorText,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Conditional",
                    Conditional,
                    null
                );
                return;
            }
            pObjectCompareDto.checkElement(
                "Name",
                Name,
                pCompareDto.Name
            );
            pObjectCompareDto.checkElement(
                "Description",
                Description,
                pCompareDto.Description
            );
            pObjectCompareDto.checkElement(
                "Value",
                Value,
                pCompareDto.Value
            );
            pObjectCompareDto.checkElement(
                "Unit",
                Unit,
                pCompareDto.Unit
            );
            pObjectCompareDto.checkElement(
                "EditAndCombo",
                EditAndCombo,
                pCompareDto.EditAndCombo
            );
            pObjectCompareDto.checkElement(
                "ReadOnly",
                ReadOnly,
                pCompareDto.ReadOnly
            );
            pObjectCompareDto.checkElement(
                "DisplayFormat",
                DisplayFormat,
                pCompareDto.DisplayFormat
            );
            pObjectCompareDto.checkElement(
                "MaxValue",
                MaxValue,
                pCompareDto.MaxValue
            );
            pObjectCompareDto.checkElement(
                "MinValue",
                MinValue,
                pCompareDto.MinValue
            );
            pObjectCompareDto.checkElement(
                "MinValueFormat",
                MinValueFormat,
                pCompareDto.MinValueFormat
            );
            pObjectCompareDto.checkElement(
                "MaxValueFormat",
                MaxValueFormat,
                pCompareDto.MaxValueFormat
            );
            pObjectCompareDto.checkElement(
                "DefaultValue",
                DefaultValue,
                pCompareDto.DefaultValue
            );
            pObjectCompareDto.checkElement(
                "ErrorText",
                ErrorText,
                pCompareDto.ErrorText
            );
            pObjectCompareDto.checkElement(
                "Conditional",
                Conditional,
                pCompareDto.Conditional
            );

            if (DeviceParameter != null) {
                DeviceParameter.CompareObject(pObjectCompareDto, pCompareDto.DeviceParameter);
            }
        }

    }

}
