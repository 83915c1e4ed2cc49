using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class GenericCockpitProcessValuePage : global::Xamarin.Forms.ContentView
    {
    }
}
