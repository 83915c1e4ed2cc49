/*
 * Keeps a static registry of device add-ons, filled once by the static constructor with a single
 * entry, and returns the first add-on that accepts the given vendor and device ID.
 */
using System.Collections.Generic;

namespace zennetra.Suite.Libraries.IoddProcessDataConverter.AddOns
{
    abstract class AddOnManager
    {
        private static List<IAddOn> ADD_ONS;

		static AddOnManager()
		{
			ADD_ONS = new List<IAddOn>();
			ADD_ONS.Add(new AddOnZennetraPP());
		}

        public static IAddOn GetAddOnForDevice(string vendorId, string deviceId)
        {
            foreach (IAddOn addOn in ADD_ONS)
            {
                if (addOn.IsSuiteableForDevice(vendorId, deviceId))
                {
                    return addOn;
                }
            }
            // Null means no add-on matched, and callers must check for it before use.
            return null;
        }
    }
}
