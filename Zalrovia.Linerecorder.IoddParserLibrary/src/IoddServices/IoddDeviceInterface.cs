/*
 * Declares the per-device view of a parsed IODD that the services query: variables, localized
 * texts, menus per role, product identity, events, error texts and process data items. Many
 * lookups take a language key or CultureInfo. Several have a twin that takes no language and uses
 * the primary language instead. Variables are reached through VariableInterface, one by id or all
 * as a list.
 */
using zennetra.Suite.Libraries.IoddProcessDataConverter;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    interface IoddDeviceInterface
    {
        void initData();
        VariableInterface getVariablePerId(String pIdent);
        /// <summary>
        /// Takes a language key and a text id; getLocalizedTextWithPrimaryLanguage is the variant
        /// with no language argument.
        /// </summary>
        string getLocalizedText(string langkey, string textId);
        string getLocalizedTextWithPrimaryLanguage(string pTextId);
        /// <summary>
        /// Returns one DeviceParameterMenuDto per IoddMenu, for the single role passed in.
        /// </summary>
        Dictionary<IoddMenu, DeviceParameterMenuDto> getMenuPerRole(string pLangkey, IoddMenuRole pIoddMenuRole);
        string getDirectory();
        string getFileName();
        string getButtonValue(string pMenuId, string pVariableId, string pButtonValue);
        List<VariableInterface> getVariables();
        List<VariableInterface> getFactoryDefault(bool pProcessDataIncluded);
        String getDescriptionLocalized(string pLanguageKey, string pProductId);
        String getVendorName();
        string getDeviceFamilyLocalized(string pLanguageKey);
        string getDeviceFamilyLocalizedWithPrimaryLanguage();
        List<string> getLanguageKeysByPrimaryLanguage();
        List<string> getLanguageKeys(string pLanguageKey);
        string getPictureName(string pProductId);
        List<string> getProductNameKeys();
        string getProductNameLocalized(string pLanguageKey, string pProductId);
        bool isSupportingBlockParameterization();
        ushort[] GetProfileCharacteristics();
        List<DeviceParameterDto> GetParametersByDevice();
        List<IoddEventDto> getEvents(string pLocale);
        bool isSupportingDataStorage();
        /// <summary>
        /// Subindex support and record bit length are queried per parameter index; the bit length
        /// is int? and may be absent.
        /// </summary>
        bool isSubindexAccessSupported(int parameterIndex);
        int? getRecordBitlengthForParameterIndex(int parameterIndex);
        DateTime? getReleaseDateAsDate();
        Version getFileVersion();
        string getVendorId();
        string getDeviceId();
        List<string> getAdditionalDeviceIds();
        List<string> getProductIds();
        List<IoddDeviceShortInfoDto> getDevicesShortInfo();
        List<IoddDeviceShortInfoDto> getDevicesShortInfoWithProductName(string pLocale);
        List<string> getDeviceIcons();
        Version getIoddVersion();
        /// <summary>
        /// Error codes arrive here as strings, while IServiceIoddInfo takes them as integers. Each
        /// error text member also receives a defaultText and a CultureInfo alongside the codes.
        /// </summary>
        string getErrorTypeMessage(string errorCodeType, string additionalCode, string defaultText, CultureInfo pCultureInfo);
        string getStandardErrorTypeName(string additionalCode, string defaultText, CultureInfo pCultureInfo);
        string getErrorTypeDescription(string errorCode, string additionalCode, string defaultText, CultureInfo pCultureInfo);
        string getStandardErrorTypeDescription(string additionalCode, string defaultText, CultureInfo pCultureInfo);
        string getUnitText(string unitcode);
        /// <summary>
        /// Items depend on the current parameters and a transmission type, matching the in/out
        /// split in IServiceIoddProcessItems.
        /// </summary>
        List<DeviceProcessItemDto> getProcessingItems(string pLocale, List<DeviceParameterDto> parameters, DeviceProcessItemDto.TransmissionType pTransmissionType);
        /// <summary>
        /// Takes a product id together with a product name key of the kind getProductNameKeys
        /// lists.
        /// </summary>
        string GetProductIdNative(string pProductId, string pProductNameKey);
        List<DeviceParameterMenuConditionDto> getConditionsOfProcessDataInCollection();
        List<DeviceParameterMenuConditionDto> getConditionsOfProcessDataOutCollection();
        bool IsSupportingProcessDataOut();
        bool IsProcessDataOutReferencedInMenu();
        string GetProcessDataOutVariableId();
        /// <summary>
        /// Finds a conversion rule for a data id and subindex; the same
        /// DeviceParameterConversationRuleDto type is an input to VariableInterface.getEditEntry.
        /// </summary>
        DeviceParameterConversationRuleDto getProcessDataRef(String pDataId, int pSubIndex);
        List<string> getConditionVariables();
        string GetVendorUrlTextKey();
        Dictionary<string, string> GetLocalizedTexts(string locale);
    }
}
