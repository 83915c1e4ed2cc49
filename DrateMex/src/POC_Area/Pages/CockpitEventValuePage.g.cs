#pragma warning disable 1591

namespace DrateMex.POC_Area.Pages {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\MultiAdapter\\Common\\CockpitEventValuePage.xaml")]
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CockpitEventValuePage : global::Xamarin.Forms.ContentView {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "6.0.0.0")]
        private void __InitComponentRuntime() {
            this.LoadFromXaml(typeof(CockpitEventValuePage));
        }
    }
}
