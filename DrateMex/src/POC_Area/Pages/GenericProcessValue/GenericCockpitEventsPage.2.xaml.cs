/*
 * Embeddable view whose only behavior is building its layout from compiled XAML markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericCockpitEventsPage : ContentView
    {
        public GenericCockpitEventsPage()
        {
            // Creates the markup-defined children; named elements are unset until this call runs.
            InitializeComponent();
        }
    }
}
