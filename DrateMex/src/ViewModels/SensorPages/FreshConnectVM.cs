/*
 * The adapter state handed to the TCC simulation page's second constructor: the adapter's channels
 * with the configuration of the sensor on each, and the temperature the slider starts at.
 */
using System.Collections.Generic;
using DrateMex.Base.MasterData;

namespace DrateMex.ViewModels.SensorPages
{
    public class FreshConnectVM
    {
        public AdapterChannels MultiAdapter { get; set; }

        public double TempValue { get; set; }

        public class AdapterChannels
        {
            public List<Channel> Channels { get; set; }
        }

        public class Channel
        {
            public SensorCurrentConfiguration SensorCurrentConfiguration { get; set; }
        }
    }
}
