/*
 * Code-behind for a XAML resource dictionary whose constructor loads the entries declared in its
 * paired XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Resources.Themes.cmnThemes
{
    public partial class cmnLightTheme : Xamarin.Forms.ResourceDictionary
    {
        public cmnLightTheme()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
