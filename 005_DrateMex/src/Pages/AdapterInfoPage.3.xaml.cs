using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Constant;
using UIComponent.LabelPopupStyle;
using UIComponent.CustomImageButton;
using DrateMex.Controls;
using DrateMex.Controls.RightSideMasterDetailPage;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdapterInfoPage : MenuContainerPage, IRightSideMasterDetailPage
    {

    }
}
