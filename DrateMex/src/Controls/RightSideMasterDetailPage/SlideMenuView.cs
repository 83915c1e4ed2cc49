/*
 * A menu that slides in from the right side of a MenuContainerPage; IsShown tells whether it is
 * open.
 */
using Xamarin.Forms;

namespace DrateMex.Controls.RightSideMasterDetailPage
{
    public class SlideMenuView : ContentView
    {
        public bool IsShown { get; set; }
    }
}
