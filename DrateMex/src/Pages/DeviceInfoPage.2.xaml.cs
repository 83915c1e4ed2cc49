/*
 * Code-behind that builds the page's build-time-compiled XAML layout when the page is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Controls.RightSideMasterDetailPage;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        public DeviceInfoPage()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
