/*
 * Declares the callbacks a master-detail page exposes for closing its drawer, page and screen
 * selection, navigation, device reads and the end of parameter writes.
 */
using Xamarin.Forms;

namespace DrateMex.POC_Area.Pages
{
    public interface IRightSideGenericMasterDetailPage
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
}
