/*
 * Backs a content view whose caption, entry and underline layout comes from compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Controls.HighlightableEntry
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HighlightableEntry : ContentView
    {
        public HighlightableEntry()
        {
            // Builds the child controls; without it the view stays empty.
            InitializeComponent();
        }
    }
}
