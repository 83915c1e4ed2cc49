using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Controls;
using DrateMex.Controls.RightSideMasterDetailPage;

namespace DrateMex.Pages
{
    public partial class AdapterInfoPage : MenuContainerPage, IRightSideMasterDetailPage
    {

    }
}
