/*
 * Declares one device variable as the IODD services see it: its parameters, edit entry, name and
 * description ids, and per-subindex value ranges and enumerations.
 */
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    interface VariableInterface
    {
        List<DeviceParameterDto> getDeviceParameter();
        bool isEditFieldAndComboBoxEntry(int? subindex);
        /// <summary>
        /// Builds an edit entry from a parameter and a conversion rule, such as one from
        /// getProcessDataRef, together with a button value and its description text.
        /// </summary>
        DeviceParameterEditEntryDto getEditEntry(DeviceParameterDto pDeviceParameterDto, DeviceParameterConversationRuleDto conversationRule, string locale, string buttonValue, string buttonDescription);
        ButtonValueDto getSystemValueButtonObject(string buttonValue, object obj, string locale);
        bool isSubindexAccessSupported();
        string getNameId();
        string getDescriptionId();
        bool isValueRange(int? subindex);
        string getLowerValue(int? subindex);
        string getUpperValue(int? subindex);
        List<ComboboxStringEntryDto> getEnums(int? subindex);
        string getSystemValueButtonName(string buttonValue);
    }
}
