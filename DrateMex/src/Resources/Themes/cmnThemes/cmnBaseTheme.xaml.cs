/*
 * A resource dictionary of shared base-theme styles, filled from its XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace DrateMex.Resources.Themes.cmnThemes
{
    public partial class cmnBaseTheme : Xamarin.Forms.ResourceDictionary
    {
        public cmnBaseTheme()
        {
            // Loads the markup's entries; before this call the dictionary holds nothing.
            InitializeComponent();
        }
    }
}
