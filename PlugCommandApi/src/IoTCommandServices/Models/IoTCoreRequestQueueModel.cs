/*
 * Links a sent command id to its command kind and response callback.
 */
using System;
namespace PlugCommandApi.IoTCommandServices.Models
{
    class IoTCoreRequestQueueModel<T, TP>
    {
        public int CommandId { get; set; }


        public TP CommandName { get; set; }


        public Action<T> Callback { get; set; }
    }
}
