/*
 * Exception type that carries only a message, with no extra state or behaviour.
 */
using System;
namespace PlugCommandApi.IoTCommandServices.Exceptions
{
    public class BluetoothNotConnectedException : Exception
    {
        public BluetoothNotConnectedException(string message) : base(message)
        {
        }
    }
}
