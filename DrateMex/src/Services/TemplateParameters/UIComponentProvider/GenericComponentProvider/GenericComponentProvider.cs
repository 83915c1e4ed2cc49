/*
 * Builds the parameter-editing controls as new zennetraGenericParameterControl instances, one per
 * call, each set to a control type and wired by data binding to whatever object later becomes the
 * control's binding context. Every bound path starts at ReferencedDataModel and is assembled by
 * GetReferencePath, so that context must expose ReferencedDataModel, with DeviceParameterDto,
 * NewValue, IsDirty and the other bound members beneath it. Picker-style controls also get a fixed
 * item list, converted from ComboboxStringEntryDto entries by GetPickerItemSource. Localized
 * dialog, reset and locale texts are read from cmnLocalization.pvrResource when the control is
 * created. The provider has no fields, so its calls share no state and may come in any order.
 */
using FreshMvvm;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Models;
using DrateMex.Resources.Localization;
using DrateMex.Services.GenericParameters;
using Plugin.CrossLogger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UIComponent;
using Xamarin.Forms;
using ControlType = UIComponent.ControlType;

namespace DrateMex.Services.TemplateParameters.UIComponentProvider.GenericComponentProvider
{
    public class GenericComponentProvider : IGenericComponentProvider
    {

        /// <summary>
        /// Returns a button-type control. ActionCommand is bound to
        /// ReferencedDataModel.SystemCommand and the command parameter to
        /// ReferencedDataModel.Instance, so both come from the same bound model. Unlike the other
        /// builders, the title comes from DeviceParameterDto.Value rather than
        /// DeviceParameterDto.Name.
        /// </summary>
        public zennetraGenericParameterControl GetButtonControl()
        {
            var button = new zennetraGenericParameterControl
            {
                zennetraControlType = ControlType.Button
            };
            button.SetBinding(zennetraGenericParameterControl.ActionCommandProperty, GetReferencePath("ReferencedDataModel", "SystemCommand"));
            button.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Value"));
            button.SetBinding(zennetraGenericParameterControl.zennetraButtonCommandParameterProperty, GetReferencePath("ReferencedDataModel", "Instance"));
            button.SetBinding(zennetraGenericParameterControl.zennetraSubTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Description"));
            // This is a plain assignment, not a binding, so the string is copied from the resource
            // once. A later change of culture does not reach controls that already exist.
            button.zennetraSubTitleResetText = cmnLocalization.pvrResource.DlgResetFactoryConfirm;
            // Only the language part of the resource culture is passed on; for example, a culture
            // of de-DE yields "de".
            button.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            return button;
        }
        /// <summary>
        /// Builds a free-text entry control whose text is bound to ReferencedDataModel.NewValue.
        /// The same DeviceParameterDto.Name path feeds both the title and the label shown next to
        /// the entry.
        /// </summary>
        public zennetraGenericParameterControl GetEntryControl()
        {
            var entry = new zennetraGenericParameterControl();
            entry.SetBinding(zennetraGenericParameterControl.zennetraEntryTextProperty, GetReferencePath("ReferencedDataModel", "NewValue"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Name"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraLabelTextForEntryProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Name"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Unit"));
            // These bindings hand over the parameter's DataType and the DisplayFormat, Gradient
            // and Offset of its ConversationRule. They walk up to four levels deep, for example
            // ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat.
            entry.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "DeviceParameter", "DataType"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraDisplayFormatProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "DisplayFormat"));
            // The model's IsDirty flag drives zennetraIsValueChanged, and HasValidationError
            // together with ErrorMessage drive the error state below.
            entry.SetBinding(zennetraGenericParameterControl.zennetraIsValueChangedProperty, GetReferencePath("ReferencedDataModel", "IsDirty"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Gradient"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Offset"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraIsErrValueProperty, GetReferencePath("ReferencedDataModel", "HasValidationError"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraErrorMessageProperty, GetReferencePath("ReferencedDataModel", "ErrorMessage"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraSubTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Description"));
            // IsHandlerUpdatingValue is bound only here and in GetEntryControlWithRange; the date
            // picker and picker builders leave it unbound.
            entry.SetBinding(zennetraGenericParameterControl.zennetraIsHandlerUpdatingValueProperty, GetReferencePath("ReferencedDataModel", "IsHandlerUpdatingValue"));
            entry.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            entry.HorizontalOptions = LayoutOptions.Fill;
            entry.zennetraControlType = ControlType.Entry;
            // The confirm text is DlgConfirmText here and in GetPickerControl, whereas the date
            // picker and ranged entry use CmnDlgOK.
            entry.zennetraOKButtonText = cmnLocalization.pvrResource.DlgConfirmText;
            entry.zennetraCancelButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            // Thickness takes left, top, right, bottom, giving 3 units above and 10 below. The
            // date picker, ranged entry and picker builders use the same margin, while both
            // read-only builders keep the default.
            entry.Margin = new Thickness(0, 3, 0, 10);
            entry.zennetraSubTitleResetText = cmnLocalization.pvrResource.DlgResetFactoryConfirm;
            return entry;
        }

        /// <summary>
        /// Builds a date-picker control with the same value, label, conversion and error bindings
        /// as GetEntryControl, minus IsHandlerUpdatingValue. It differs from the entry control in
        /// its DatePicker control type and its CmnDlgOK confirm text.
        /// </summary>
        public zennetraGenericParameterControl GetDatePickerControl()
        {
            var entry = new zennetraGenericParameterControl();
            entry.SetBinding(zennetraGenericParameterControl.zennetraEntryTextProperty, GetReferencePath("ReferencedDataModel", "NewValue"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Name"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraLabelTextForEntryProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Name"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Unit"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "DeviceParameter", "DataType"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraIsValueChangedProperty, GetReferencePath("ReferencedDataModel", "IsDirty"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Gradient"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Offset"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraDisplayFormatProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "DisplayFormat"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraIsErrValueProperty, GetReferencePath("ReferencedDataModel", "HasValidationError"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraErrorMessageProperty, GetReferencePath("ReferencedDataModel", "ErrorMessage"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraSubTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Description"));
            entry.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            entry.HorizontalOptions = LayoutOptions.Fill;
            entry.zennetraControlType = ControlType.DatePicker;
            entry.zennetraOKButtonText = cmnLocalization.pvrResource.CmnDlgOK;
            entry.zennetraCancelButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            entry.Margin = new Thickness(0, 3, 0, 10);
            entry.zennetraSubTitleResetText = cmnLocalization.pvrResource.DlgResetFactoryConfirm;
            return entry;
        }

        /// <summary>
        /// Builds an entry control like GetEntryControl that additionally binds
        /// DeviceParameterDto.MinValue and MaxValue to zennetraMinText and zennetraMaxText.
        /// </summary>
        public zennetraGenericParameterControl GetEntryControlWithRange()
        {
            var entry = new zennetraGenericParameterControl();
            entry.SetBinding(zennetraGenericParameterControl.zennetraEntryTextProperty, GetReferencePath("ReferencedDataModel", "NewValue"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Name"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraLabelTextForEntryProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Name"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraMinTextProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "MinValue"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraMaxTextProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "MaxValue"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Unit"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "DeviceParameter", "DataType"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraDisplayFormatProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "DisplayFormat"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraIsValueChangedProperty, GetReferencePath("ReferencedDataModel", "IsDirty"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Gradient"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Offset"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraIsErrValueProperty, GetReferencePath("ReferencedDataModel", "HasValidationError"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraErrorMessageProperty, GetReferencePath("ReferencedDataModel", "ErrorMessage"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraSubTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Description"));
            entry.SetBinding(zennetraGenericParameterControl.zennetraIsHandlerUpdatingValueProperty, GetReferencePath("ReferencedDataModel", "IsHandlerUpdatingValue"));
            entry.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            entry.HorizontalOptions = LayoutOptions.Fill;
            entry.zennetraOKButtonText = cmnLocalization.pvrResource.CmnDlgOK;
            entry.zennetraCancelButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            entry.Margin = new Thickness(0, 3, 0, 10);
            entry.zennetraSubTitleResetText = cmnLocalization.pvrResource.DlgResetFactoryConfirm;
            return entry;
        }

        /// <summary>
        /// Builds a selection control from a fixed item list, with the selected entry bound to
        /// ReferencedDataModel.NewValue. The showFreeInput flag defaults to false and is passed to
        /// the control unchanged.
        /// </summary>
        public zennetraGenericParameterControl GetPickerControl(List<ComboboxStringEntryDto> pickerItems, ControlType controlType, bool showFreeInput = false)
        {
            // Only Picker and PickerWithEntry share the single build block; any other type throws
            // before a control is created.
            switch (controlType)
            {
                case ControlType.Picker:
                case ControlType.PickerWithEntry:
                    {
                        var control = new zennetraGenericParameterControl();
                        // The items are converted once, so entries added to pickerItems afterwards
                        // do not appear in the control. A null list yields an empty picker plus a
                        // logged warning.
                        var pickerItemSource = GetPickerItemSource(pickerItems);
                        // The converted items are copied into a new list of object before being
                        // handed to the control.
                        control.zennetraItemSource = pickerItemSource.Cast<Object>().ToList();
                        // The control receives property names as strings, "Value" for the display
                        // text and "Key" for the actual item. Using nameof keeps these strings in
                        // step if ModelForPicker's properties are renamed.
                        control.zennetraBindingText = nameof(ModelForPicker.Value);
                        control.zennetraActualItemName = nameof(ModelForPicker.Key);
                        control.SetBinding(zennetraGenericParameterControl.zennetraSelectedActualItemProperty, GetReferencePath("ReferencedDataModel", "NewValue"));

                        control.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Name"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraSubTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Description"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "DeviceParameter", "DataType"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraDisplayFormatProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "DisplayFormat"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraIsValueChangedProperty, GetReferencePath("ReferencedDataModel", "IsDirty"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Gradient"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Offset"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraIsErrValueProperty, GetReferencePath("ReferencedDataModel", "HasValidationError"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraErrorMessageProperty, GetReferencePath("ReferencedDataModel", "ErrorMessage"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Unit"));
                        // Range limits are bound here as well, so picker controls carry MinValue
                        // and MaxValue just like the ranged entry.
                        control.SetBinding(zennetraGenericParameterControl.zennetraMinTextProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "MinValue"));
                        control.SetBinding(zennetraGenericParameterControl.zennetraMaxTextProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "MaxValue"));

                        control.zennetraShowFreeInput = showFreeInput;
                        // The requested type is stored unchanged, which is the only difference
                        // between the Picker and PickerWithEntry results.
                        control.zennetraControlType = controlType;
                        control.HorizontalOptions = LayoutOptions.Fill;
                        control.zennetraOKButtonText = cmnLocalization.pvrResource.DlgConfirmText;
                        control.zennetraCancelButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
                        control.Margin = new Thickness(0, 3, 0, 10);
                        control.zennetraSubTitleResetText = cmnLocalization.pvrResource.DlgResetFactoryConfirm;
                        control.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
                        return control;
                    }

                default:
                    // InvalidDataException comes from System.IO; callers must pass one of the two
                    // picker types.
                    throw new InvalidDataException("Only picker or picker_with_entry control type is supported for this method");
            }
        }
        /// <summary>
        /// Builds a read-only control. Item-list setup happens only when itemSource is a List of
        /// ComboboxStringEntryDto; null or any other type, such as a string, skips that block,
        /// because the is test is false for null.
        /// </summary>
        public zennetraGenericParameterControl GetReadOnlyControl(Object itemSource)
        {
            var control = new zennetraGenericParameterControl();
            if (itemSource is List<ComboboxStringEntryDto>)
            {
                var pickerItemSource = GetPickerItemSource(itemSource as List<ComboboxStringEntryDto>);
                control.zennetraItemSource = pickerItemSource.Cast<Object>().ToList();
                control.zennetraBindingText = nameof(ModelForPicker.Value);
                control.zennetraActualItemName = nameof(ModelForPicker.Key);
                // The selection binding is added only when at least one entry has Selected set to
                // true. An empty list makes Any return false, so no selection is bound.
                if ((itemSource as List<ComboboxStringEntryDto>).Any(a => a.Selected))
                    control.SetBinding(zennetraGenericParameterControl.zennetraSelectedActualItemProperty, GetReferencePath("ReferencedDataModel", "NewValue"));

            }

            // The read-only type is set after the optional item setup and before the bindings;
            // both paths end up with this type.
            control.zennetraControlType = UIComponent.ControlType.ReadOnly;


            control.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Name"));
            // The description goes to zennetraDescriptionLabelText here, instead of the subtitle
            // property the editable builders use.
            control.SetBinding(zennetraGenericParameterControl.zennetraDescriptionLabelTextProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Description"));
            // NewValue is bound to the entry text on every path, so the value text is available
            // even when no selection binding was made.
            control.SetBinding(zennetraGenericParameterControl.zennetraEntryTextProperty, GetReferencePath("ReferencedDataModel", "NewValue"));
            control.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "DeviceParameter", "DataType"));
            control.SetBinding(zennetraGenericParameterControl.zennetraDisplayFormatProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "DisplayFormat"));
            control.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Offset"));
            control.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "ConversationRule", "Gradient"));
            control.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath("ReferencedDataModel", "DeviceParameterDto", "Unit"));
            control.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            return control;
        }

        /// <summary>
        /// Builds a read-only control with fixed text and no bindings. A pair ("Serial", "123")
        /// gives the title "Serial" and the value text "123", and these never refresh afterwards.
        /// </summary>
        public zennetraGenericParameterControl GetReadOnlyControlWithoutBinding(KeyValuePair<string, string> titleValuePair)
        {
            var control = new zennetraGenericParameterControl();
            control.zennetraControlType = UIComponent.ControlType.ReadOnly;
            control.zennetraTitle = titleValuePair.Key;
            control.zennetraEntryText = titleValuePair.Value;
            control.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            return control;

        }

        /// <summary>
        /// Turns the DTO list into ModelForPicker items, copying only Key and Value; the Selected
        /// flag is not carried over. The result is never null.
        /// </summary>
        private List<ModelForPicker> GetPickerItemSource(List<ComboboxStringEntryDto> pickerItems)
        {
            var pickerItemSource = new List<ModelForPicker>();
            // A null list logs a warning and returns an empty list. An empty input list returns an
            // empty list without any warning.
            if (pickerItems != null)
            {
                foreach (var item in pickerItems)
                {
                    // Input order is preserved and duplicate keys are copied as they are, one item
                    // per entry.
                    pickerItemSource.Add(new ModelForPicker { Key = item.Key, Value = item.Value });
                }
            }
            else
            {
                CrossLogger.Current.Warn("The picker items is null");
            }
            return pickerItemSource;
        }

        /// <summary>
        /// Joins the given names with dots into a binding path relative to the control's binding
        /// context. For example, ("ReferencedDataModel", "DeviceParameterDto", "Name") becomes
        /// "ReferencedDataModel.DeviceParameterDto.Name".
        /// </summary>
        private static string GetReferencePath(params String[] parameters)
        {
            String str = String.Empty;
            for (int i = 0; i < parameters.Length; i++)
            {
                // The first name is added without a leading dot and each later one is prefixed
                // with a dot. With no arguments the result is an empty string, and with one
                // argument it is that name alone.
                if (i == 0)
                {
                    str += parameters[i];
                }
                else
                {
                    str = str + "." + parameters[i];
                }
            }
            return str;
        }

    }
}
