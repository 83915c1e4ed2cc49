/*
 * Resource dictionary whose theme entries are filled in from its XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Resources.Themes.cmnThemes
{
    public partial class cmnDarkTheme : ResourceDictionary
    {
        public cmnDarkTheme()
        {
            // Without this call the dictionary holds no styles or colours.
            InitializeComponent();
        }
    }
}
