/*
 * Contract for the Xamarin.Forms layout building blocks of template parameter pages: scroll views,
 * grids and stacks with ids, title labels, per-parameter controls, overview tiles and custom
 * controls.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes.GenericParameterization.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DrateMex.Services.TemplateParameters.UIComponentProvider
{
    public interface ITemplateUIComponentProvider
    {
        ScrollView GetScrollView(StackLayout contents);
        Grid GetGridWithTwoEqualRowsOneColumn(string id);
        StackLayout GetVerticalStackLayout(string id);
        StackLayout GetStackLayoutWithOptions();
        Label GetTitleLabel(string title);
        /// <summary>
        /// Takes an int control code and data, the same shape as the pair GetTypeOfControl returns.
        /// </summary>
        View GetControlForParameter(int controlType, object data);
        /// <summary>
        /// customControlDto is optional and defaults to null.
        /// </summary>
        View GetOverviewTile(List<ParameterDto> parameterDtos, CustomControlDto customControlDto = null);
        View GetCustomControl(CustomControlDto customControlDto);
        (int, object) GetTypeOfControl(DeviceParameterEditEntryDto editEntryDto);
    }
}
