/*
 * Pairs the returned IO-Link master details with the response status of the request that fetched
 * them.
 */
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.IoTCommandServices.Models;

namespace PlugCommandApi.IoTCommandServices
{
    public class MasterDetailResult
    {
        public IoLinkMaster MasterDetail { get; set; }

        public IoTCoreResponseStatus ResponseStatus { get; set; }
    }
}
