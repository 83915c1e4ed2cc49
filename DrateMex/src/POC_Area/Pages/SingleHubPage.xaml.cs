/*
 * Xamarin.Forms view whose content is built entirely from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DrateMex.POC_Area.Pages
{
    public partial class IdentificationPage : ContentView
    {
		public IdentificationPage()
        {
            // Builds the XAML-declared child controls; must run before they are used.
            InitializeComponent();
        }
    }
}
