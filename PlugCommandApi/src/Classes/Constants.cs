/*
 * Fixes the addresses for process data, port event and IO-Link event subscriptions, their callback
 * names, and the command id tied to each subscription. The static constructor gathers every fixed
 * id into ReservedCommunicationIds. Util.GetCommandId consults that list, so an id it picks for an
 * ordinary command never equals one of them. Port-specific addresses and callback names contain
 * {0} and must be formatted with the port number first.
 */
using System.Collections.Generic;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Enums;
using PlugCommandApi.Interfaces;

namespace PlugCommandApi.Classes
{
    public class Constants
    {
        /// <summary>
        /// These two are the same paths as IoTConstants.IoLinkDeviceUrls.PdinUrl and PdoutUrl.
        /// </summary>
        public const string IotPdinEventUrl = "/iolinkmaster/port[{0}]/iolinkdevice/pdin";

        public const string IotPdoutEventUrl = "/iolinkmaster/port[{0}]/iolinkdevice/pdout";

        /// <summary>
        /// Provides access to PDIn and PdOut IOT events
        /// </summary>
        public const string IoTPdinAndPdoutSubscriptionUrl = "/iolinkmaster/iolinklbevent/datachanged/subscribe";

        /// <summary>
        /// All above event ids to be stored here while subscribing to the event
        /// </summary>
        public const string IoTEventIdsSubscribedKey = "SubscribedEventIds";

        /// <summary>
        /// Provides access to Unscribe PDIn and PdOut IOT events
        /// </summary>
        public const string IoTCorePDEventUnscriptionUrl = "/iolinkmaster/iolinklbevent/datachanged/unsubscribe";

        /// <summary>
        /// Per port, the subscribe and unsubscribe addresses sit on either side of
        /// IoLinkEventDataParsingUrl, which is the bare path of the event data point.
        /// </summary>
        public const string IoLinkEventSubscriptionUrl = "/iolinkmaster/port[{0}]/iolinkdevice/iolinkevent/datachanged/subscribe";

        public const string IoLinkEventDataParsingUrl = "/iolinkmaster/port[{0}]/iolinkdevice/iolinkevent";

        public const string IoLinkEventUnSubscriptionUrl = "/iolinkmaster/port[{0}]/iolinkdevice/iolinkevent/datachanged/unsubscribe";

        ///// <summary>
        ///// Constant to be used while subscribing to events. Callback url to get  PD event
        ///// </summary>
        public const string PdEventCallbackUrlFirstEvent = "/pdval1";

        ///// <summary>
        ///// Constant to be used while subscribing to events. Callback url to get the second PD event
        ///// </summary>
        public const string PdEventCallbackUrlSecondEvent = "/pdval2";

        ///// <summary>
        ///// Constant to be used while subscribing to events. Callback url to get  PDOUT event
        ///// </summary>
        public const string PdoutEventCallbackUrl = "/portspdout";

        ///// <summary>
        ///// Constant to be used while subscribing to events. Callback url to get  PortEvent event
        ///// </summary>
        public const string PortEventCallbackUrl = "/p_{0}_e";

        /// <summary>
        /// Constant to be used while IOLink subscriptions. Callback url to get IoLink Evnet data
        /// </summary>
        public const string IoLinkEventCallBackUrl = "soeevnt{0}";

        ///// <summary>
        ///// Port event subscription url
        ///// </summary>
        public const string PortEventSubscriptionUrl = "/iolinkmaster/port[{0}]/portevent/datachanged/subscribe";

        ///// <summary>
        ///// Command id stored for the PD subscription of the first port
        ///// </summary>
        public const int PdSubscriptionCommunicationIdFirst = 1;

        ///// <summary>
        ///// Command id stored for the PD subscription of the second port
        ///// </summary>
        public const int PdSubscriptionCommunicationIdSecond = 2;

        ///// <summary>
        ///// Port number and the command ids to be used accesible
        ///// </summary>
        public static readonly Dictionary<int, int> PortEventCommandIds = new Dictionary<int, int> { { 1, 3 }, { 2, 4 }, { 3, 5 }, { 4, 6 }, { 5, 7 }, { 6, 8 }, { 7, 9 }, { 8, 10 } };

        ///// <summary>
        ///// Port number and ids to be used for io link event subscriptions
        ///// </summary>
        public static readonly Dictionary<int, int> IoLinkEventCommandIds = new Dictionary<int, int> { { 1, 11 }, { 2, 12 }, { 3, 13 }, { 4, 14 }, { 5, 15 }, { 6, 16 }, { 7, 17 }, { 8, 18 } };

        /// <summary>
        /// List of command Ids reserved for IoT PD in PDout event.
        /// </summary>
        public static readonly List<int> ReservedCommunicationIds;

        /// <summary>
        /// Runs once before Constants is first used, so the list is complete before GetCommandId
        /// reads it. The list holds 1 and 2, the port event ids 3 to 10 and the IO-Link event ids
        /// 11 to 18: every number from 1 to 18, once each. A new fixed id added to these
        /// dictionaries or constants is kept out of random ids automatically.
        /// </summary>
        static Constants()
        {
            ReservedCommunicationIds = new List<int>();
            ReservedCommunicationIds.Add(PdSubscriptionCommunicationIdFirst);
            ReservedCommunicationIds.Add(PdSubscriptionCommunicationIdSecond);
            // Only the id values are reserved. The port number keys are not.
            ReservedCommunicationIds.AddRange(PortEventCommandIds.Values);
            ReservedCommunicationIds.AddRange(IoLinkEventCommandIds.Values);
        }

    }
}
