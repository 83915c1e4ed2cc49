/*
 * The TCC simulation page's view model of its second constructor: the page and the configuration
 * of the temperature sensor it simulates.
 */
using DrateMex.Base.MasterData;
using Xamarin.Forms;

namespace DrateMex.ViewModels.SensorPages
{
    public class TCCViewModel
    {
        public TCCViewModel(Page page, SensorCurrentConfiguration sensorCurrentConfiguration)
        {
            Page = page;
            SensorCurrentConfiguration = sensorCurrentConfiguration;
        }

        public Page Page { get; }

        public SensorCurrentConfiguration SensorCurrentConfiguration { get; }
    }
}
