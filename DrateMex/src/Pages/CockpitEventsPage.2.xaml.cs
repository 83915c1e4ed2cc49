using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitEventsPage : ContentView
    {
        public CockpitEventsPage()
        {
            InitializeComponent();
        }
    }
}
