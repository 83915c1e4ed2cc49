/*
 * Declares the calls a right-side master-detail page offers, so drawer-menu and page code can
 * close the drawer, switch detail screens, open help, adapter, recording and device-info views,
 * and report device reads and completed parameter writes to the page.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.Utility;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Xamarin.Forms;

namespace DrateMex.POC_Area.Pages
{
    public interface IRightSideMasterDetailPage
    {
        void CloseDrawerMenu();
        /// <summary>
        /// The interface leaves the mapping from this index to a screen to the implementing page.
        /// </summary>
        void OnPageSelected(int selectedPageIndex);
        void OnParameterizationScreenSelected();
        void OnMasterOverviewScreenSelected();
        void OnCockpitScreenSelected();
        void OnSimulationScreenSelected();
        void OnDeviceInfoClicked();
        void NavigateToHelpScreen();
        void NavigateAdapterList();
        void NavigateToRecordingSettings();
        void NavigateToRecordedData();
        void OnReadFromDeviceClicked();
        void FinishedWritingParameterValuesOnDevice(int delayDuration);
    }
}
