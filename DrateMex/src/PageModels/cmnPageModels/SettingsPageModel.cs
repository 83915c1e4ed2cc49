/*
 * Page model of the settings page (Home menu "Settings"): the colour scheme and the language of the
 * app. A choice is sent to the App ("ChangeTheme" with the theme number, "ChangeLanguage" with the
 * culture name), which applies and stores it. Its "Message" entry opens the message settings.
 */
using System.Collections.Generic;
using System.Linq;
using DrateMex.Models;
using FreshMvvm;
using Xamarin.Forms;

namespace DrateMex.PageModels.cmnPageModels
{
    public class SettingsPageModel : FreshBasePageModel
    {
        private int _selectedThemeIndex = GlobalSettings.UIThemeCollection.Keys.ToList().IndexOf(GlobalSettings.CurrentTheme);
        private int _selectedLanguageIndex = GlobalSettings.UILanguageCollection.Keys.ToList().IndexOf(Resources.Localization.cmnLocalization.pvrResource.Culture?.Name);

        public Command MessageSettingsCommand => new Command(async () => await CoreMethods.PushPageModel<MessagePageModel>());

        public List<string> Themes => GlobalSettings.UIThemeCollection.Values.ToList();

        public List<string> Languages => GlobalSettings.UILanguageCollection.Values.ToList();

        public int SelectedThemeIndex
        {
            get => _selectedThemeIndex;
            set
            {
                if (value < 0 || value >= GlobalSettings.UIThemeCollection.Count || value == _selectedThemeIndex) return;
                _selectedThemeIndex = value;
                MessagingCenter.Send(this, "ChangeTheme", GlobalSettings.UIThemeCollection.Keys.ElementAt(value));
                RaisePropertyChanged(nameof(SelectedThemeIndex));
            }
        }

        public int SelectedLanguageIndex
        {
            get => _selectedLanguageIndex;
            set
            {
                if (value < 0 || value >= GlobalSettings.UILanguageCollection.Count || value == _selectedLanguageIndex) return;
                _selectedLanguageIndex = value;
                MessagingCenter.Send(this, "ChangeLanguage", GlobalSettings.UILanguageCollection.Keys.ElementAt(value));
                RaisePropertyChanged(nameof(SelectedLanguageIndex));
            }
        }
    }
}
