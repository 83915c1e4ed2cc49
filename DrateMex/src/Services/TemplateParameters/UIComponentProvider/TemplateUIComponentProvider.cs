/*
 * Builds Xamarin.Forms views for template parameters from device parameter data. GetTypeOfControl
 * turns an edit entry into a pair of an integer control type and a data payload, and
 * GetControlForParameter maps that pair to a view from the generic component provider.
 * GetCustomControl maps a string control type to a view from the custom component provider.
 * GetOverviewTile builds a tile bound to its context's Name, OnClickedCommand, Id, IsDirty and
 * IsInvalid, and can embed a graph obtained through GetCustomControl. The two injected providers
 * are the only state, and they are set once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Resources.Localization;
using DrateMex.Services.TemplateParameters.UIComponentProvider.CustomComponentProvider;
using DrateMex.Services.TemplateParameters.UIComponentProvider.GenericComponentProvider;
using UIComponent;
using Xamarin.Forms;

namespace DrateMex.Services.TemplateParameters.UIComponentProvider
{
    public class TemplateUIComponentProvider : ITemplateUIComponentProvider
    {
        /// <summary>
        /// Supplies the graph and composite views that GetCustomControl returns.
        /// </summary>
        private readonly ICustomComponentProvider _customComponentProvider;
        /// <summary>
        /// Supplies the basic input views that GetControlForParameter returns.
        /// </summary>
        private readonly IGenericComponentProvider _genericComponentProvider;

        public TemplateUIComponentProvider(ICustomComponentProvider customComponentProvider, IGenericComponentProvider genericComponentProvider)
        {
            _customComponentProvider = customComponentProvider;
            _genericComponentProvider = genericComponentProvider;
        }

        /// <summary>
        /// When GetTypeOfControl sees a read-only entry whose DisplayFormat equals this value, it
        /// chooses ReadonlyWithoutBinding with a name/value pair as data.
        /// </summary>
        public const string DeviceInfoId = "deviceInfo";

        /// <summary>
        /// controlType should be a GenericParameters.ControlType constant, normally taken with data
        /// from GetTypeOfControl. Data must match the case: a List&lt;ComboboxStringEntryDto&gt;
        /// for both dropdowns and a KeyValuePair&lt;string, string&gt; for ReadonlyWithoutBinding,
        /// or the cast throws. An unknown type returns null, so callers must allow for no view.
        /// </summary>
        public View GetControlForParameter(int controlType, object data)
        {
            switch (controlType)
            {
                case GenericParameters.ControlType.Button:
                    return _genericComponentProvider.GetButtonControl();
                case GenericParameters.ControlType.DropDown:
                    // The two dropdown cases share GetPickerControl and differ only in the picker
                    // kind and the flag, false here and true in the next case.
                    return _genericComponentProvider.GetPickerControl((List<ComboboxStringEntryDto>)data, ControlType.Picker, false);
                case GenericParameters.ControlType.DropDownWithEditField:
                    return _genericComponentProvider.GetPickerControl((List<ComboboxStringEntryDto>)data, ControlType.PickerWithEntry, true);
                case GenericParameters.ControlType.Entry:
                    return _genericComponentProvider.GetEntryControl();
                case GenericParameters.ControlType.EntryWithRange:
                    return _genericComponentProvider.GetEntryControlWithRange();
                case GenericParameters.ControlType.Readonly:
                    // Readonly passes data uncast, so whatever payload GetTypeOfControl kept is
                    // accepted.
                    return _genericComponentProvider.GetReadOnlyControl(data);
                case GenericParameters.ControlType.ReadonlyWithoutBinding:
                    return _genericComponentProvider.GetReadOnlyControlWithoutBinding((KeyValuePair<string, string>)data);
                case GenericParameters.ControlType.Datepicker:
                    return _genericComponentProvider.GetDatePickerControl();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The match on ControlType is exact and case-sensitive. For example, "cakeView" yields
        /// GetPieChartView, but "CakeView" falls to default. A null dto or an unlisted name returns
        /// null.
        /// </summary>
        public View GetCustomControl(CustomControlDto customControlDto)
        {
            if (customControlDto != null)
                switch (customControlDto?.ControlType)
                {
                    case "outputGraph":
                        return _customComponentProvider.GetOutputGraph(customControlDto);
                    case "offsetGraph":
                        return _customComponentProvider.GetOffsetGraph(customControlDto);
                    case "outputGraphOverview":
                        return _customComponentProvider.GetOverviewOutputGraph(customControlDto);
                    case "offsetGraphOverview":
                        return _customComponentProvider.GetOverviewOffsetGraph(customControlDto);
                    case "physicalneedsgraph":
                        return _customComponentProvider.GetPhysicalNeedsGraph(customControlDto);
                    case "tccOutputGraph":
                        return _customComponentProvider.GetTCCOutputGraph(customControlDto);
                    case "tccOverviewOutputGraph":
                        return _customComponentProvider.GetTCCOverviewOutputGraph(customControlDto);
                    case "twoButtons":
                        return _customComponentProvider.GetControlWithTwoButtons(customControlDto);
                    case "cakeView":
                        return _customComponentProvider.GetPieChartView(customControlDto);
                    case "mvqDonutView":
                        return _customComponentProvider.GetMVQDonutView(customControlDto);
                    case "labelWithButton":
                        return _customComponentProvider.GetLabelButtonControl(customControlDto);
                    case "multipleCommandButton":
                        return _customComponentProvider.GetBlinkParameterControl(customControlDto);
                    default:
                        return null;
                }
            return null;
        }

        /// <summary>
        /// Two GridLength.Star rows share the height equally. For example, 400 units of height give
        /// 200 per row. The id is stored in ClassId.
        /// </summary>
        public Grid GetGridWithTwoEqualRowsOneColumn(string id)
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ClassId = id;
            return grid;
        }

        /// <summary>
        /// A null customControlDto builds a plain list tile. Any other dto builds a tile with a
        /// graph. The binding paths are relative to the BindingContext that the caller gives the
        /// tile.
        /// </summary>
        public View GetOverviewTile(List<ParameterDto> parameterDtos, CustomControlDto customControlDto = null)
        {
            if (customControlDto == null)
            {
                var parameterOverviewTile = new zennetraParameterOverviewTile();
                parameterOverviewTile.Margin = new Thickness(10, 5, 10, 5);
                parameterOverviewTile.MinimumHeightRequest = 150;
                // The tile gets the two-letter ISO language name of the pvrResource culture, such
                // as "en".
                parameterOverviewTile.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;

                //binding
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTile.zennetraTitleProperty, "Name");
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTile.TileClickCommandProperty, "OnClickedCommand");
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTile.zennetraTileClickCommandParameterProperty, "Id");
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTile.zennetraIsValueChangedProperty, "IsDirty");
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTile.zennetraIsErrorValueProperty, "IsInvalid");

                if (parameterDtos != null)
                {
                    // An item whose NewValue is null is seeded with CurrentValue, so the value
                    // path set below shows the current value before any edit. This changes the
                    // caller's objects, and the graph branch does not do it.
                    foreach (var item in parameterDtos)
                    {
                        if (item.ReferencedDataModel != null && item.ReferencedDataModel.NewValue == null)
                        {
                            item.ReferencedDataModel.NewValue = item.ReferencedDataModel.CurrentValue;
                        }

                    }
                    // The items are copied into a new List<object>. Later additions to
                    // parameterDtos are not seen by the tile, though changes to the items
                    // themselves are.
                    parameterOverviewTile.zennetraItemSource = parameterDtos.Cast<object>().ToList();
                    // Gives "ReferencedDataModel.DeviceParameterDto.Name", which the tile
                    // evaluates against each item.
                    parameterOverviewTile.zennetraLabelBindingText = GetReferencePath(nameof(ParameterDto.ReferencedDataModel), "DeviceParameterDto", "Name");
                    parameterOverviewTile.zennetraValueBindingText = GetReferencePath(nameof(ParameterDto.ReferencedDataModel), "NewValue");
                }
                return parameterOverviewTile;
            }
            else
            {
                var parameterOverviewTile = new zennetraParameterOverviewTileWithGraph();
                parameterOverviewTile.Margin = new Thickness(10, 5, 10, 5);
                // Phones get a 150-unit tile and other idioms a 260-unit tile. The graph below is
                // 140 or 240 units square, which leaves room inside the tile.
                parameterOverviewTile.HeightRequest = (Device.Idiom == TargetIdiom.Phone ? 150 : 260);
                parameterOverviewTile.zennetraCurrentLocale = cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName;

                //binding
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTileWithGraph.zennetraTitleProperty, "Name");
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTileWithGraph.TileClickCommandProperty, "OnClickedCommand");
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTileWithGraph.zennetraTileClickCommandParameterProperty, "Id");
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTileWithGraph.zennetraIsValueChangedProperty, "IsDirty");
                parameterOverviewTile.SetBinding(zennetraParameterOverviewTileWithGraph.zennetraIsErrorValueProperty, "IsInvalid");

                if (parameterDtos != null)
                {
                    parameterOverviewTile.zennetraItemSource = parameterDtos.Cast<object>().ToList();
                    parameterOverviewTile.zennetraLabelBindingText = GetReferencePath(nameof(ParameterDto.ReferencedDataModel), "DeviceParameterDto", "Name");
                    parameterOverviewTile.zennetraValueBindingText = GetReferencePath(nameof(ParameterDto.ReferencedDataModel), "NewValue");
                }
                // The graph comes from the same dispatch as standalone custom controls. The cast
                // below requires that view to be an SKCanvasView.
                var graphView = GetCustomControl(customControlDto);
                graphView.HeightRequest = (Device.Idiom == TargetIdiom.Phone ? 140 : 240);
                graphView.WidthRequest = (Device.Idiom == TargetIdiom.Phone ? 140 : 240);

                parameterOverviewTile.zennetraOverviewGraph = (SkiaSharp.Views.Forms.SKCanvasView)graphView;
                return parameterOverviewTile;
            }
        }
        /// <summary>
        /// The scroll view fills its parent both ways and holds contents as its only child.
        /// </summary>
        public ScrollView GetScrollView(StackLayout contents)
        {
            return new ScrollView()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Content = contents
            };
        }

        /// <summary>
        /// FillAndExpand in both directions lets the layout take the space that the parent layout
        /// leaves over.
        /// </summary>
        public StackLayout GetStackLayoutWithOptions()
        {
            return new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Padding is 20 left, 30 top, 5 right and 10 bottom. The text color comes from the
        /// TextColorWhiteOpa70 dynamic resource, so it follows later changes to that resource
        /// entry.
        /// </summary>
        public Label GetTitleLabel(string title)
        {
            var label = new Label
            {
                Text = title,
                Padding = new Thickness(20, 30, 5, 10),
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            return label;
        }

        /// <summary>
        /// The checks run in a fixed order: combobox, then button, then entry kinds, and after that
        /// ReadOnly can override the type. For example, a combobox with EditAndCombo gives
        /// DropDownWithEditField with the entry list as data. If it is also ReadOnly, the type
        /// becomes Readonly and the list stays as data.
        /// </summary>
        public (int, object) GetTypeOfControl(DeviceParameterEditEntryDto editEntryDto)
        {
            int type;
            object data;
            // Comparing with true turns the nullable result of the conditional call into a plain
            // bool.
            if (editEntryDto?.isCombobox() == true)
            {
                if (editEntryDto.EditAndCombo)
                {
                    type = GenericParameters.ControlType.DropDownWithEditField;
                }
                else
                {
                    type = GenericParameters.ControlType.DropDown;
                }
                // Both dropdown types carry the combobox string entry list, which
                // GetControlForParameter casts back to List<ComboboxStringEntryDto>.
                data = editEntryDto.Combo.ComboboxStringEntryList;
            }

            else if (editEntryDto.isButton())
            {
                type = GenericParameters.ControlType.Button;
                // A button carries its Value string. GetControlForParameter ignores the data for
                // buttons.
                data = editEntryDto.Value;
            }

            else
            {
                // A range needs both bounds set. With bounds, a date picker is chosen if
                // DefaultValue or Value is exactly "yyyy-mm-dd", or if DataId is
                // "V_Installation_Date". Otherwise the type is EntryWithRange. For example,
                // MinValue 0, MaxValue 100 and DefaultValue "5" give EntryWithRange.
                if (editEntryDto.MinValue != null && editEntryDto.MaxValue != null)
                {
                    if (!string.IsNullOrEmpty(editEntryDto.DefaultValue) && editEntryDto.DefaultValue.Equals("yyyy-mm-dd"))
                    {
                        type = GenericParameters.ControlType.Datepicker;
                    }
                    else if (!string.IsNullOrEmpty(editEntryDto.Value) && editEntryDto.Value.Equals("yyyy-mm-dd"))
                    {
                        type = GenericParameters.ControlType.Datepicker;
                    }
                    else if (editEntryDto.DeviceParameter?.DataId == "V_Installation_Date")
                    {
                        type = GenericParameters.ControlType.Datepicker;
                    }
                    else
                    {
                        type = GenericParameters.ControlType.EntryWithRange;
                    }
                }

                else
                    type = GenericParameters.ControlType.Entry;

                // An empty entry DefaultValue falls back to the device parameter's DefaultValue.
                // With no device parameter, the entry's own value is used, even when it is null or
                // empty.
                if (editEntryDto.DeviceParameter != null && string.IsNullOrEmpty(editEntryDto.DefaultValue) )
                {
                    data = editEntryDto.DeviceParameter.DefaultValue;
                }
                else
                {
                    data = editEntryDto.DefaultValue;
                }
            }

            // ReadOnly replaces only the type. Data keeps whatever the branches above chose.
            if (editEntryDto.ReadOnly)
            {
                type = GenericParameters.ControlType.Readonly;
            }

            // The comparison with DeviceInfoId is case-sensitive. In this case data becomes the
            // pair of the entry Name and the device parameter's Value, so DeviceParameter must be
            // non-null.
            if (editEntryDto.ReadOnly && editEntryDto.DisplayFormat != null && editEntryDto.DisplayFormat.Equals(DeviceInfoId))
            {
                type = GenericParameters.ControlType.ReadonlyWithoutBinding;
                data = new KeyValuePair<string, string>(editEntryDto.Name, editEntryDto.DeviceParameter.Value);
            }

            return (type, data);

        }

        /// <summary>
        /// Returns an empty StackLayout with its ClassId set to id and the default layout options.
        /// </summary>
        public StackLayout GetVerticalStackLayout(string id)
        {
            var stackLayout = new StackLayout();
            stackLayout.ClassId = id;
            return stackLayout;
        }

        /// <summary>
        /// Joins the parts with dots, and the first part gets no leading dot. For example, ("A",
        /// "B", "C") gives "A.B.C", a single part is returned as it is, and no parts give an empty
        /// string.
        /// </summary>
        private static string GetReferencePath(params string[] parameters)
        {
            string path = string.Empty;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i == 0)
                {
                    path += parameters[i];
                }
                else
                {
                    path += "." + parameters[i];
                }
            }
            return path;
        }
    }
}
