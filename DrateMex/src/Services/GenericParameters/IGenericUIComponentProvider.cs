/*
 * Contract for creating the Xamarin.Forms pieces of a generic parameter page: scroll views, menu
 * stacks, title labels, parameter controls and an overview tile.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Models;
using System.Collections.Generic;
using UIComponent;
using Xamarin.Forms;

namespace DrateMex.Services.GenericParameters
{
    public interface IGenericUIComponentProvider
    {
        ScrollView GetScrollView(StackLayout menuContents);
        StackLayout GetParentMenuStack(string menuId);
        StackLayout GetOverviewMenuStack();
        Label GetMenuTitleLabel(string title);
        /// <summary>
        /// Takes an int control code and a value, the same shape as the pair GetTypeOfControl
        /// returns.
        /// </summary>
        View GetControlForParameter(int controlType, object value);
        zennetraParameterOverviewTile GetOverviewTile(List<CustomDeviceParameterEditEntryDto> commands = null);
        (int, object) GetTypeOfControl(DeviceParameterEditEntryDto editEntryDto);
    }
}
