/*
 * A view with no logic of its own; every control and binding comes from its markup, which is
 * compiled at build time.
 */
using LocalDevicesMGMT.Shared.CmdLib;
using LocalDevicesMGMT.Shared.DTOs.Plcc;
using LocalDevicesMGMT.Shared.Services.Model;
using DrateMex.Services;
using Plugin.CrossBluetooth;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitEventsPage : ContentView
    {
        public CockpitEventsPage()
        {
            // Until this runs, the markup's controls and any named element fields do not exist.
            InitializeComponent();
        }
    }
}
