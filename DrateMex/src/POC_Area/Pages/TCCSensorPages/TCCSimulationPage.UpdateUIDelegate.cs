/*
 * Declares a nested delegate type for methods taking no arguments and returning nothing.
 */
using DrateMex.Controls.RightSideMasterDetailPage;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    public partial class TCCSimulationPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        public delegate void UpdateUIDelegate();
    }
}
