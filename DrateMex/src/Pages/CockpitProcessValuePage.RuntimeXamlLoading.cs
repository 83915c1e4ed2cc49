/*
 * Loads this view's layout from its XAML at runtime, then binds named elements to fields.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    public partial class CockpitProcessValuePage : ContentView
    {
        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(CockpitProcessValuePage));
            // Name lookups must follow LoadFromXaml, which creates the named elements.
            MainPage = (CockpitProcessValuePage)this.FindByName("MainPage");
            pvListView = (ListView)this.FindByName("pvListView");
        }
    }
}
