/*
 * Embeddable view whose constructor builds its XAML-declared elements and adds no logic of its
 * own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericCockpitEventsPage : ContentView
    {
        public GenericCockpitEventsPage()
        {
            // Fields named in the XAML stay null until this call returns, so it must run first.
            InitializeComponent();
        }
    }
}
