/*
 * Page model of the licence page; the page loads and shows the licence text itself.
 */
using FreshMvvm;

namespace DrateMex.PageModels.cmnPageModels.cmnInfoPageModels
{
    public class LicenseInfoPageModel : FreshBasePageModel
    {
    }
}
