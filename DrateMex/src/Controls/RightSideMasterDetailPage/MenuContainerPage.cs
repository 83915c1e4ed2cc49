/*
 * Page with a slide menu on its right side: the page sets SlideMenu and opens and closes it with
 * ShowMenu and HideMenu.
 */
using Xamarin.Forms;

namespace DrateMex.Controls.RightSideMasterDetailPage
{
    public class MenuContainerPage : ContentPage
    {
        public SlideMenuView SlideMenu { get; set; }

        public void ShowMenu()
        {
            if (SlideMenu != null)
            {
                SlideMenu.IsShown = true;
                SlideMenu.IsVisible = true;
            }
        }

        public void HideMenu()
        {
            if (SlideMenu != null)
            {
                SlideMenu.IsShown = false;
                SlideMenu.IsVisible = false;
            }
        }
    }
}
