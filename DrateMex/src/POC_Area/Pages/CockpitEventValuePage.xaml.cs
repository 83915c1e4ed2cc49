/*
 * Loads its compiled XAML layout and binds it to a newly created CockpitProcessEventPageModel.
 */
using DrateMex.POC_Area.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitEventValuePage : ContentView
    {
        public CockpitEventValuePage()
        {
            InitializeComponent();
            // Every construction creates its own model instance rather than reusing an existing
            // one.
            this.BindingContext = new CockpitProcessEventPageModel();
        }
    }
}
