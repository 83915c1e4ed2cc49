using FreshMvvm;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Features.TCCSensor.CCSensor.ViewModels;
using DrateMex.Repository;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TCCSimulationPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        public TCCSimulationPage()
        {
            InitializeComponent();
        }

        public delegate void UpdateUIDelegate();
    }
}
