/*
 * Contract for the helper behind the template parameter provider. Through getters it exposes
 * parsed state: edit entries, device parameters, cached device info exchange data, menu views
 * keyed by ParameterMenuDto, menu condition parameters and erroneous parameters. It builds menu
 * views from exchange data, checks validations when a value changes, and raises events for view
 * updates and button clicks.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.Utility;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DrateMex.Services.TemplateParameters
{
    public interface ITemplateParametersProviderHelper
    {
        List<ReferencedDataModel> ErroneousParameters { get; }
        List<DeviceParameterEditEntryDto> DeviceParameterEdits { get; }
        List<DeviceParameterDto> DeviceParameters { get; }
        List<DeviceParameterExchangeDto> DeviceInfoCachedExchangeDtos { get; }
        List<ParameterDto> DeviceInfoParameters { get; }
        Dictionary<ParameterMenuDto, View> ParametersMenuDictionary { get; }
        List<string> MenuCondtionParameters { get; }
        event EventHandler UpdateViewEventHandler;
        event EventHandler ButtonClickedEventHandler;
        void Init(List<DeviceParameterExchangeDto> exchangeDtos);
        void CreateParameterMenuViews(List<DeviceParameterExchangeDto> exchangeDtos);
        List<DeviceParameterEditEntryDto> GetDeviceParameterEditEntries(List<DeviceParameterExchangeDto> exchangeDtos);
        /// <summary>
        /// The list is passed by ref, so an implementation may add entries to the caller's list or
        /// replace the list the caller holds.
        /// </summary>
        void AddDeviceInfoExchangeParameters(ref List<DeviceParameterExchangeDto> parameterWithRawValues);
        void CheckValidations(ParameterValueChangedEventArgs eventArgs);
        void InitDeviceDetails(string vendorId, string deviceId, string productId, string locale);
        View LoadSimulationMenu();
        View LoadTheDiagnosisMenu();
        View LoadTheOverviewMenu();
        void SetDeviceDto(DeviceDto deviceDto);
        void SetDeviceParameterEditDtoInReferencedParameters(List<ParameterDto> referencedParameters);
        void SetDirtyParametersInCache();
        void StoreTheMenuConditions();
        /// <summary>
        /// Only the menu and parentGrid are required; both flags default to false and exchangeDtos
        /// defaults to null.
        /// </summary>
        void TraverseMenu(ParameterMenuDto parameterMenuDto, Grid parentGrid, bool ignoreButtons = false,
            bool setReadOnly = false, List<DeviceParameterExchangeDto> exchangeDtos = null);
        void Clean();
        void ResetParameters(List<ParameterDto> parameters);
        void ResetReferenceParameters(List<ParameterDto> referencedParameters);
        /// <summary>
        /// Gives the helper a reference back to an ITemplateParametersProvider.
        /// </summary>
        void SetTemplateProvider(ITemplateParametersProvider templateParametersProvider);
        string GetDeviceInfoParameterValue(int index);
    }
}
