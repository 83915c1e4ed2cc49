/*
 * Declares a narrower navigation contract for the right-side master-detail page, with process,
 * events and device-info screens, plus the icon choices for toast popups.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Xamarin.Essentials;
using DrateMex.POC_Area.Pages;
using DrateMex.POC_Area.PageModels;
using DrateMex.Classes.ParameterizationConfiguration;
using Xamarin.Forms;

namespace DrateMex.Pages
{
    public interface IRightSideMasterDetailPage
    {
        void CloseDrawerMenu();
        void OnPageSelected(int selectedPageIndex);
        void OnProcessScreenSelected();
        void OnEventsScreenSelected();
        void OnDeviceInfoSelected();
        void NavigateToHelpScreen();
        void NavigateAdapterList();
        void OnReadFromDeviceClicked();
        void FinishedWritingParameterValuesOnDevice(int delayDuration);
    }

    /// <summary>
    /// Three severities a toast popup can show, from success through warning to error.
    /// </summary>
    public enum ToastPopupIcon
    {
        Ok,
        Warning,
        Error
    }
}
