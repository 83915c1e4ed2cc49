/*
 * Page model of the message settings: whether the app offers the IODD catalogue download and tells
 * of new adapter firmware. Both are stored as the "don't show again" check boxes of those popups
 * (IODDPopupPage, FirmwareUpdatePopup), so a switch that is on clears its check box.
 */
using System;
using DrateMex.Classes;
using DrateMex.Resources.Localization.cmnLocalization;
using FreshMvvm;
using Newtonsoft.Json;

namespace DrateMex.PageModels.cmnPageModels
{
    public class MessagePageModel : FreshBasePageModel
    {
        public string DialogTitle => pvrResource.MenuItemMessage;

        public bool IODDCatalogueCurrentValue => !IsChecked(Constants.IODDCheckBoxKey);

        public bool NewFirmwareCurrentValue => !IsChecked(Constants.FirmwareUpdateCheckBoxKey);

        public async void ResetIODDCatalogueSetting(bool showMessage)
        {
            await Constants.IODDCheckBoxKey.AddValueToApplicationProperties(JsonConvert.SerializeObject(!showMessage));
        }

        public async void ResetNewFirmwareSetting(bool showMessage)
        {
            await Constants.FirmwareUpdateCheckBoxKey.AddValueToApplicationProperties(JsonConvert.SerializeObject(!showMessage));
        }

        private static bool IsChecked(string key)
        {
            return Convert.ToBoolean(key.GetValueFromApplicationProperties<string>());
        }
    }
}
