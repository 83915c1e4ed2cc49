/*
 * Builds the Xamarin.Forms views for a device parameter editing screen: scroll and stack
 * containers and title labels for menus, overview tiles for configuration steps, and one generic
 * parameter control per parameter. GetTypeOfControl inspects a DeviceParameterEditEntryDto and
 * returns a ControlType integer plus the data that control needs. GetControlForParameter takes
 * that pair and dispatches to a private builder. Each builder creates a fresh control and binds
 * its properties by path, so values appear only once the caller gives the control a BindingContext
 * with the members those paths name. The class keeps no state between calls.
 */
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Plugin.CrossLogger;
using UIComponent;
using Xamarin.Forms;
using System.Linq;
using DrateMex.Resources.Localization;
using DrateMex.Models;
using static DrateMex.Classes.Util;

namespace DrateMex.Services.GenericParameters
{
    /// <summary>
    /// Genric parameter control provider for managing UI components
    /// </summary>
    public class GenericUIComponentProvider : IGenericUIComponentProvider
    {
        #region Methods

        /// <summary>
        /// Gets the scrollview.
        /// </summary>
        /// <param name="menuContents">Menu contents.</param>
        /// <returns>The scroll view.</returns>
        public ScrollView GetScrollView(StackLayout menuContents)
        {
            // Fill in both directions lets the scroll view take all the space its parent offers.
            // menuContents becomes its only child and scrolls as one block.
            return new ScrollView { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Content = menuContents };
        }

        /// <summary>
        /// Gets the parent menu stack.
        /// </summary>
        /// <returns>The parent menu stack.</returns>
        public StackLayout GetParentMenuStack(string menuId)
        {
            // The layout is tagged with menuId through ClassId, so callers can tell menu stacks
            // apart, and it is returned with no children.
            StackLayout parentMenuLayout = new StackLayout();
            parentMenuLayout.ClassId = menuId;
            return parentMenuLayout;
        }

        /// <summary>
        /// Gets the overview menu stack.
        /// </summary>
        /// <returns>The overview menu stack.</returns>
        public StackLayout GetOverviewMenuStack()
        {
            // The height request is fixed at 110 units and the stack starts empty, unlike the
            // tiles from GetOverviewTile, which request 140.
            return new StackLayout { HeightRequest = 110 };
        }

        /// <summary>
        /// Gets the menu title label.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <returns>The menu title label.</returns>
        public Label GetMenuTitleLabel(string title)
        {
            // Thickness order is left, top, right, bottom: the text is indented 20 units, with 30
            // above it and 10 below.
            Label titleLabel = new Label() { Text = title, Padding = new Thickness(20, 30, 5, 10) };
            titleLabel.HorizontalOptions = LayoutOptions.Fill;
            // Device.GetNamedSize resolves the platform's medium font size for labels, so the
            // absolute size differs between platforms.
            titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            titleLabel.HorizontalTextAlignment = TextAlignment.Start;
            titleLabel.VerticalTextAlignment = TextAlignment.Center;
            // A dynamic resource, unlike a fixed color, follows later changes to the
            // TextColorWhiteOpa70 entry in the resource dictionaries.
            titleLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            return titleLabel;
        }



        /// <summary>
        /// Used this method to get different control for different setting parameter types
        /// </summary>
        /// <param name="controlType">Contol type.</param>
        /// <param name="value">Control value.</param>
        /// <returns>The control for parameter.</returns>
        public View GetControlForParameter(int controlType, object value)
        {
            // controlType is one of the integer ControlType constants, normally taken from
            // GetTypeOfControl. Only seven values produce a control. Switch, OverviewTitle,
            // ReadonlyWithoutBinding, OverviewTileWithControl and Datepicker fall through to
            // default and yield null, so callers must handle a null view.
            switch (controlType)
            {
                case ControlType.Button: return GetButtonControl();
                // The three dropdown cases cast value to a list of ComboboxStringEntryDto. Any
                // other type throws InvalidCastException. Null passes the cast and ends up as an
                // empty item list with a logged warning. Plain DropDown gets no free input; case 4
                // adds free input; case 11 also binds min and max.
                case ControlType.DropDown: return GetPickerControl((List<ComboboxStringEntryDto>)value, UIComponent.ControlType.Picker);
                case ControlType.DropDownWithEditField: return GetPickerControl((List<ComboboxStringEntryDto>)value, UIComponent.ControlType.PickerWithEntry, true);
                case ControlType.DropDownWithEditFieldWithRange: return GetPickerControl((List<ComboboxStringEntryDto>)value, UIComponent.ControlType.PickerWithEntry, true, true);
                case ControlType.Entry: return GetEntryControl();
                case ControlType.EntryWithRange: return GetEntryControlWithRange();
                // value is passed through unchanged, and GetReadOnlyControl decides from its
                // runtime type whether to show a picker list or plain text.
                case ControlType.Readonly: return GetReadOnlyControl(value);
                default: return null;
            }
        }

        /// <summary>
        /// Get the entry control type.
        /// </summary>
        /// <returns></returns>
        private zennetraGenericParameterControl GetEntryControl()
        {
            // Every binding below is a path resolved against the control's BindingContext, which
            // this method never sets. The entry text follows NewValue and the changed marker
            // follows IsDirty.
            zennetraGenericParameterControl entryControl = new zennetraGenericParameterControl();
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraEntryTextProperty, nameof(CustomDeviceParameterEditEntryDto.NewValue));
            // Name feeds both the title and the label next to the entry field.
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Name)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraLabelTextForEntryProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Name)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Unit)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraIsValueChangedProperty, nameof(CustomDeviceParameterEditEntryDto.IsDirty));
            // DataType, DisplayFormat, Gradient and Offset sit on nested objects, so their member
            // names are handed to GetReferencePath from outer to inner.
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.DeviceParameter), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.DeviceParameter.DataType)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraDisplayFormatProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.DisplayFormat)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.Gradient)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.Offset)));
            // The control receives only the two-letter language code of the resource culture, for
            // example "de" for a de-DE culture, not the full culture name.
            entryControl.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            entryControl.HorizontalOptions = LayoutOptions.Fill;
            // The UIComponent prefix is required here. This namespace defines its own ControlType
            // class, which takes precedence over the imported UIComponent type inside this
            // namespace.
            entryControl.zennetraControlType = UIComponent.ControlType.Entry;
            // Dialog captions are copied as strings from the localized resources when the control
            // is built.
            entryControl.zennetraOKButtonText = cmnLocalization.pvrResource.CmnDlgOK;
            entryControl.zennetraCancelButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            // Margin is left 0, top 3, right 0, bottom 10; the range entry and picker controls use
            // the same spacing.
            entryControl.Margin = new Thickness(0, 3, 0, 10);
            return entryControl;
        }

        /// <summary>
        /// Gets the entry control with range.
        /// </summary>
        /// <returns>The entry control with range.</returns>
        private zennetraGenericParameterControl GetEntryControlWithRange()
        {
            // Same bindings and settings as GetEntryControl, plus MinValue and MaxValue bound to
            // the min and max text properties.
            zennetraGenericParameterControl entryControl = new zennetraGenericParameterControl();
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraEntryTextProperty, nameof(CustomDeviceParameterEditEntryDto.NewValue));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Name)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraLabelTextForEntryProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Name)));
            // These bind the lower and upper limits the control receives for the typed value.
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraMinTextProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.MinValue)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraMaxTextProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.MaxValue)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Unit)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraIsValueChangedProperty, nameof(CustomDeviceParameterEditEntryDto.IsDirty));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.DeviceParameter), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.DeviceParameter.DataType)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraDisplayFormatProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.DisplayFormat)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.Gradient)));
            entryControl.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.Offset)));
            entryControl.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            entryControl.HorizontalOptions = LayoutOptions.Fill;
            entryControl.zennetraOKButtonText = cmnLocalization.pvrResource.CmnDlgOK;
            entryControl.zennetraCancelButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            entryControl.Margin = new Thickness(0, 3, 0, 10);

            return entryControl;
        }

        /// <summary>
        /// Gets the picker control type.
        /// </summary>
        /// <param name="pickerItems">Picker items.</param>
        /// <param name="controlType">Control type.</param>
        /// <param name="showFreeInput">If set to <c>true</c> free input.</param>
        /// <returns>The picker control type.</returns>
        private zennetraGenericParameterControl GetPickerControl(List<ComboboxStringEntryDto> pickerItems, UIComponent.ControlType controlType, bool showFreeInput = false, bool hasRange = false)
        {
            zennetraGenericParameterControl pickerControl = new zennetraGenericParameterControl();
            // Entries are copied into ModelForPicker objects before the picker sees them; a null
            // list gives an empty picker rather than an exception.
            List<ModelForPicker> pickerItemsModel = GetPickerItemSource(pickerItems);
            // Cast<object>().ToList() builds a new list of object from the picker models for the
            // item source.
            pickerControl.zennetraItemSource = pickerItemsModel.Cast<object>().ToList();

            // Value supplies the displayed text and Key the actual item name. The selected actual
            // item is then bound to NewValue on the next line.
            pickerControl.zennetraBindingText = nameof(ModelForPicker.Value);
            pickerControl.zennetraActualItemName = nameof(ModelForPicker.Key);
            pickerControl.SetBinding(zennetraGenericParameterControl.zennetraSelectedActualItemProperty, nameof(CustomDeviceParameterEditEntryDto.NewValue));
            pickerControl.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Name)));
            // Pickers show the parameter Description as their subtitle, which the entry controls
            // do not bind.
            pickerControl.SetBinding(zennetraGenericParameterControl.zennetraSubTitleProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Description)));
            pickerControl.SetBinding(zennetraGenericParameterControl.zennetraIsValueChangedProperty, nameof(CustomDeviceParameterEditEntryDto.IsDirty));
            pickerControl.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.DeviceParameter), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.DeviceParameter.DataType)));
            pickerControl.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Unit)));
            pickerControl.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.Gradient)));
            pickerControl.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.Offset)));

            // GetControlForParameter passes hasRange as true only for
            // DropDownWithEditFieldWithRange. Other pickers leave the min and max properties
            // unbound.
            if (hasRange)
            {
                pickerControl.SetBinding(zennetraGenericParameterControl.zennetraMinTextProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.MinValue)));
                pickerControl.SetBinding(zennetraGenericParameterControl.zennetraMaxTextProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.MaxValue)));
            }

            // showFreeInput defaults to false; both edit-field dropdown types pass true.
            pickerControl.zennetraShowFreeInput = showFreeInput;
            pickerControl.zennetraControlType = controlType;
            pickerControl.HorizontalOptions = LayoutOptions.Fill;
            pickerControl.zennetraOKButtonText = cmnLocalization.pvrResource.CmnDlgOK;
            pickerControl.zennetraCancelButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            pickerControl.Margin = new Thickness(0, 3, 0, 10);
            // The reset confirmation text is set only on picker and button controls in this class.
            pickerControl.zennetraSubTitleResetText = cmnLocalization.pvrResource.DlgResetFactoryConfirm;

            return pickerControl;
        }

        /// <summary>
        /// Gets the picker item source.
        /// </summary>
        /// <param name="pickerItems">Picker items.</param>
        /// <returns>The picker item source.</returns>
        private List<ModelForPicker> GetPickerItemSource(List<ComboboxStringEntryDto> pickerItems)
        {
            // The result is never null, so callers can always cast and enumerate it.
            var pickerItemsModel = new List<ModelForPicker>();
            if (pickerItems != null)
            {
                // Each combobox entry maps to one picker item in the same order, with duplicate
                // keys copied as they are. Only Key and Value are carried over, not the Selected
                // flag.
                foreach (var item in pickerItems)
                {
                    pickerItemsModel.Add(new ModelForPicker { Key = item.Key, Value = item.Value });
                }
            }
            else
            {
                // A null source is logged as a warning instead of throwing, and the caller gets
                // the empty list.
                CrossLogger.Current.Warn("The picker items is null");
            }
            return pickerItemsModel;
        }

        /// <summary>
        /// Gets the button control type.
        /// </summary>
        /// <returns>The button control type.</returns>
        private zennetraGenericParameterControl GetButtonControl()
        {
            // Button controls get no margin, horizontal options or dialog captions, unlike the
            // entry and picker controls.
            zennetraGenericParameterControl buttonControl = new zennetraGenericParameterControl();
            buttonControl.zennetraControlType = UIComponent.ControlType.Button;
            // The title shows the parameter's Value and the subtitle its Name, the reverse of the
            // other controls, where Name is the title.
            buttonControl.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Value)));
            buttonControl.SetBinding(zennetraGenericParameterControl.zennetraSubTitleProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Name)));
            // A tap runs the bound SystemCommand, with the bound Instance supplied as the command
            // parameter.
            buttonControl.SetBinding(zennetraGenericParameterControl.ActionCommandProperty, nameof(CustomDeviceParameterEditEntryDto.SystemCommand));
            buttonControl.SetBinding(zennetraGenericParameterControl.zennetraButtonCommandParameterProperty, nameof(CustomDeviceParameterEditEntryDto.Instance));
            buttonControl.zennetraSubTitleResetText = cmnLocalization.pvrResource.DlgResetFactoryConfirm;
            buttonControl.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            return buttonControl;
        }

        /// <summary>
        /// Gets the overview title and overview title with control.
        /// </summary>
        /// <param name="commands">Commands.</param>
        /// <returns>The overview tile.</returns>
        public zennetraParameterOverviewTile GetOverviewTile(List<CustomDeviceParameterEditEntryDto> commands = null)
        {
            // Tiles are bound to a configuration step: MenuName as title, and OnClickedCommand on
            // tap with the step ID as parameter.
            zennetraParameterOverviewTile overviewTile = new zennetraParameterOverviewTile();
            overviewTile.Margin = new Thickness(10, 5, 10, 5);
            overviewTile.HeightRequest = 140;
            overviewTile.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            overviewTile.SetBinding(zennetraParameterOverviewTile.zennetraTitleProperty, nameof(Classes.ParameterizationConfiguration.ConfigurationStep.MenuName));
            overviewTile.SetBinding(zennetraParameterOverviewTile.TileClickCommandProperty, nameof(Classes.ParameterizationConfiguration.ConfigurationStep.OnClickedCommand));
            // BindingMode.OneWay lets the ID flow only from the source into the tile, never back.
            overviewTile.SetBinding(zennetraParameterOverviewTile.zennetraTileClickCommandParameterProperty, nameof(Classes.ParameterizationConfiguration.ConfigurationStep.ID), BindingMode.OneWay);
            // nameof only yields the string "IsDirty". Like the other paths, it resolves against
            // whatever object is the tile's binding context.
            overviewTile.SetBinding(zennetraParameterOverviewTile.zennetraIsValueChangedProperty, nameof(CustomDeviceParameterEditEntryDto.IsDirty));

            // Without commands the tile gets only the step bindings above. With commands, it
            // receives them as items, with Name as each item's label path and NewValue as its
            // value path.
            if (commands != null)
            {
                overviewTile.zennetraItemSource = commands.Cast<object>().ToList();
                overviewTile.zennetraLabelBindingText = GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Name));
                // This path is a string literal rather than a nameof, so renaming NewValue will
                // not update it.
                overviewTile.zennetraValueBindingText = GetReferencePath("NewValue");
            }

            return overviewTile;
        }

        /// <summary>
        /// Get readonly control for textbox and dropdown.
        /// </summary>
        /// <param name="itemSource">Item source.</param>
        /// <returns>Readonly control for textbox and dropdown.</returns>
        private zennetraGenericParameterControl GetReadOnlyControl(object itemSource)
        {
            zennetraGenericParameterControl readOnlyControl = new zennetraGenericParameterControl();
            // The is check fails for null and for any other type, so only a real combobox list
            // produces a picker-style read-only control. Anything else shows plain text through
            // the NewValue entry binding below.
            if (itemSource is List<ComboboxStringEntryDto>)
            {
                List<ModelForPicker> pickerItemsModel = GetPickerItemSource((List<ComboboxStringEntryDto>)itemSource);
                readOnlyControl.zennetraItemSource = pickerItemsModel.Cast<object>().ToList();

                readOnlyControl.zennetraBindingText = nameof(ModelForPicker.Value);
                readOnlyControl.zennetraActualItemName = nameof(ModelForPicker.Key);
                // The selected item is bound only if some entry has Selected set; for entries A
                // unselected and B selected the binding is made. With no selection the items are
                // present but unbound, and the text still comes from NewValue.
                if ((itemSource as List<ComboboxStringEntryDto>).Any(a => a.Selected))
                {
                    readOnlyControl.SetBinding(zennetraGenericParameterControl.zennetraSelectedActualItemProperty, nameof(CustomDeviceParameterEditEntryDto.NewValue));
                }
            }
            // The picker and plain-text cases share the type, title, text, format and unit
            // bindings that follow.
            readOnlyControl.zennetraControlType = UIComponent.ControlType.ReadOnly;
            readOnlyControl.SetBinding(zennetraGenericParameterControl.zennetraTitleProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Name)));
            readOnlyControl.SetBinding(zennetraGenericParameterControl.zennetraEntryTextProperty, nameof(CustomDeviceParameterEditEntryDto.NewValue));
            readOnlyControl.SetBinding(zennetraGenericParameterControl.zennetraDataTypeProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.DeviceParameter), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.DeviceParameter.DataType)));
            readOnlyControl.SetBinding(zennetraGenericParameterControl.zennetraDisplayFormatProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.DisplayFormat)));
            readOnlyControl.SetBinding(zennetraGenericParameterControl.zennetraGradientProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.Gradient)));
            readOnlyControl.SetBinding(zennetraGenericParameterControl.zennetraOffsetProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.ConversationRule.Offset)));
            readOnlyControl.SetBinding(zennetraGenericParameterControl.zennetraUnitProperty, GetReferencePath(nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto), nameof(CustomDeviceParameterEditEntryDto.DeviceParameterDto.Unit)));
            readOnlyControl.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;
            return readOnlyControl;
        }

        /// <summary>
        /// Get different control for different setting parameter types..
        /// </summary>
        /// <param name="editEntryDto">Edit entry dto.</param>
        /// <returns>Control type and data.</returns>
        public (int, object) GetTypeOfControl(DeviceParameterEditEntryDto editEntryDto)
        {
            // Returns the ControlType constant and the payload GetControlForParameter expects;
            // editEntryDto must not be null. Example: a combobox with EditAndCombo set, MinValue 0
            // and MaxValue 100 gives DropDownWithEditFieldWithRange (11) with its entry list. With
            // only MinValue set it gives DropDownWithEditField (4).
            int controlType;
            object data;
            // Combobox is tested before button, so an entry that matches both becomes a dropdown.
            if (editEntryDto.isCombobox())
            {
                if (editEntryDto.EditAndCombo)
                {
                    // The range variant needs both limits; a single limit counts as no range.
                    controlType = editEntryDto.MinValue.HasValue && editEntryDto.MaxValue.HasValue ? ControlType.DropDownWithEditFieldWithRange : ControlType.DropDownWithEditField;
                }
                else
                {
                    controlType = ControlType.DropDown;
                }
                // Combo is read without a null check, relying on isCombobox being true only when
                // it is present.
                data = editEntryDto.Combo.ComboboxStringEntryList;
            }
            else if (editEntryDto.isButton())
            {
                controlType = ControlType.Button;
                data = editEntryDto.Value;
            }
            else
            {
                // Same rule as for dropdowns: both limits give EntryWithRange, otherwise Entry.
                controlType = editEntryDto.MinValue.HasValue && editEntryDto.MaxValue.HasValue ? ControlType.EntryWithRange : ControlType.Entry;
                // The device parameter's DefaultValue is used only when DeviceParameter exists and
                // this entry's DefaultValue is null or empty. For example, an entry default of ""
                // with a device default of "5" gives "5". With no DeviceParameter, the entry's own
                // default is kept even if empty.
                data = editEntryDto.DeviceParameter != null && string.IsNullOrEmpty(editEntryDto.DefaultValue) ? editEntryDto.DeviceParameter.DefaultValue : editEntryDto.DefaultValue;
            }

            // ReadOnly overrides whatever type was chosen above but keeps its data. A read-only
            // combobox still passes its entry list, which GetReadOnlyControl shows as a picker
            // list. A read-only entry or button passes a value that is not a list and shows as
            // text.
            if (editEntryDto.ReadOnly)
            {
                controlType = ControlType.Readonly;
            }
            return (controlType, data);
        }

        #endregion Methods

    }
}
