/*
 * Models for provisioning a simulated master and the devices on its ports, plus a factory that
 * builds a default setup. GetDefaultConfiguration first builds one Device per port from a fixed ID
 * table. It then maps each Device, in order, to a DeviceProvisioningConfiguration with string IDs
 * and port numbers counting up from 1. It returns both lists so callers get the typed devices and
 * the provisioning data together.
 */
using IoLinkSimulator.Models.ClientMasterConfig;
using System.Collections.Generic;

namespace IoLinkSimulator.Models.ClientMasterConfig
{
    public class DeviceProvisioningConfiguration
    {
        public string VendorId { get; set; }
        public string DeviceId { get; set; }
        public int PortNo { get; set; }
        public uint ProcessValueTimerInterval { get; set; } = 500;
        /// <summary>
        /// Has no initializer, so it stays 0 unless a caller sets it; GetDefaultConfiguration
        /// leaves it at 0.
        /// </summary>
        public uint EventsTimerInterval { get; set; }
        public ProcessValueGenerationPattern ProcessValueGenerationPattern { get; set; }
        /// <summary>
        /// GetDefaultConfiguration does not set this, so it stays null there.
        /// </summary>
        public List<ParameterDependencyRule> DependencyRules { get; set; }
    }

    public class MasterConfiguration
    {
        public List<DeviceProvisioningConfiguration> DeviceProvisioningConfigurations { get; set; }

        public string ProductCode { get; set; } = "";

        public string AppSpecTag { get; set; } = "";

        public uint ProcessValueTimerInterval { get; set; } = 500;

        public class Device
        {
            public int DeviceId { get; set; }
            public int VendorId { get; set; }
        }

        /// <summary>
        /// ports must be at most 8, the length of deviceIds; a larger value throws
        /// IndexOutOfRangeException, and zero or a negative value gives two empty lists. For
        /// example, ports = 2 gives device IDs 925 and 595 on ports 1 and 2, stored as "925" and
        /// "595" in the provisioning entries.
        /// </summary>
        public static (MasterConfiguration, List<Device>) GetDefaultConfiguration(int ports)
        {
            List<Device> list = new List<Device>();

            var deviceIds = new int[] { 925, 595, 1129, 478, 706, 1028, 967, 1367 };

            for (var i = 0; i < ports; i++)
            {
                list.Add(new Device()
                {
                    VendorId = 310,
                    DeviceId = deviceIds[i]
                });
            }

            var config = new MasterConfiguration();

            config.DeviceProvisioningConfigurations = new List<DeviceProvisioningConfiguration>();

            var portNo = 1;
            foreach (var device in list)
            {
                var conf = new DeviceProvisioningConfiguration();

                conf.DeviceId = device.DeviceId.ToString();
                conf.VendorId = device.VendorId.ToString();
                // The post-increment gives the first device port 1, and each device after it the
                // next number, matching the order of list.
                conf.PortNo = portNo++;
                conf.ProcessValueGenerationPattern = ProcessValueGenerationPattern.Sine;
                conf.ProcessValueTimerInterval = 500;

                config.DeviceProvisioningConfigurations.Add(conf);
            }

            return (config,list);
        }
    }

    public class DeviceParameter
    {
        public int Index { get; set; }
        public int Subindex { get; set; }
        public int PortNo { get; set; }
        public string Value { get; set; }
        public string Masterid { get; set; }


    }

    public class ParameterDependencyRule
    {
        public Parameter SourceParam { get; set; }
        /// <summary>
        /// Selects one of the three target kinds in TriggerTargetType for the fields below.
        /// </summary>
        public TriggerTargetType ValueTypeToUpdate { get; set; }
        public string ProcessValueNameToUpdate { get; set; }
        public Parameter ParameterToUpdate { get; set; }
        public int EventCodeToTrigger { get; set; }
    }

    public class Parameter
    {
        public int Index { get; set; }
        public int SubIndex { get; set; }
        public string TriggerValue { get; set; }
    }

    public enum ProcessValueGenerationPattern
    {
        Sine = 0,
        Square = 1,
        Default = 2
    }


    public enum TriggerTargetType
    {
        ProcessValue = 0,
        Event = 1,
        Parameter = 2
    }
}
