/*
 * Contract for creating the basic parameter controls: button, picker, entry with or without range,
 * read-only and date picker. Each is returned as a zennetraGenericParameterControl.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System.Collections.Generic;
using UIComponent;

namespace DrateMex.Services.TemplateParameters.UIComponentProvider.GenericComponentProvider
{
    public interface IGenericComponentProvider
    {
        zennetraGenericParameterControl GetButtonControl();
        zennetraGenericParameterControl GetPickerControl(List<ComboboxStringEntryDto> pickerItems, ControlType controlType, bool showFreeInput = false);
        zennetraGenericParameterControl GetEntryControl();
        zennetraGenericParameterControl GetEntryControlWithRange();
        zennetraGenericParameterControl GetReadOnlyControl(object itemSource);
        /// <summary>
        /// Unlike GetReadOnlyControl, takes a fixed title and value string pair instead of an item
        /// source.
        /// </summary>
        zennetraGenericParameterControl GetReadOnlyControlWithoutBinding(KeyValuePair<string, string> titleValuePair);
        zennetraGenericParameterControl GetDatePickerControl();
    }
}
