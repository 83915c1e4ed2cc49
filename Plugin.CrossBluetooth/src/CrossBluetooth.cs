/*
 * Routes every caller to one Bluetooth backend and fans backend notifications out to static
 * events. Current picks the mock or the Android implementation on each access by reading UseMock.
 * IsSupported goes through a lazily created instance that fixes that choice at first use. Backends
 * report outcomes through RaiseBluetoothEvent, which wraps the payload in an ApiResponse of the
 * type registered for that event kind and invokes the matching event. A successful socket
 * connection is also recorded in ConnectedDevice, which the Android implementation later reads
 * when writing commands.
 */
using Android.Util;
using Plugin.CrossBluetooth.MockRepository;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using System;
using System.Collections.Generic;

namespace Plugin.CrossBluetooth
{
    public static class CrossBluetooth
    {
        /// <summary>
        /// PublicationOnly lets several threads run CreateCrossBluetooth at once but keeps only the
        /// first result. The factory reads UseMock just then, so changing UseMock later does not
        /// change what IsSupported sees.
        /// </summary>
        private static Lazy<ICrossBluetooth> implementation = new Lazy<ICrossBluetooth>(CreateCrossBluetooth, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        /// <summary>
        /// When true the mock implementation is used; otherwise the platform implementation
        /// </summary>
        public static bool UseMock { get; set; }
        public static event EventHandler<ApiResponse<List<BluetoothConnection>>> DevicesFound;
        public static event EventHandler<ApiResponse<BluetoothConnection>> DeviceFound;
        public static event EventHandler<ApiResponse<bool>> ScanningStopped;
        public static event EventHandler<ApiResponse<BluetoothConnection>> DeviceConnected;
        public static event EventHandler<ApiResponse<BluetoothConnection>> DeviceDisconnected;
        public static event EventHandler<ApiResponse<byte[]>> DataReceived;
        public static event EventHandler<ApiResponse<bool>> BluetoothEnabled;
        public static event EventHandler<ApiResponse<bool>> SocketConnectionFailed;
        public static event EventHandler<ApiResponse<BluetoothConnection>> SocketConnectionSuccess;

        internal const string LogTag = "CrossBluetooth";

        /// <summary>
        /// Payload type for each event kind. RaiseBluetoothEvent looks up both the conversion
        /// target and the ApiResponse type argument here, so an event kind needs an entry before it
        /// can be raised. For example, DataReceived maps to byte[], which produces an ApiResponse
        /// of byte[].
        /// </summary>
        internal static Dictionary<BluetoothEvent, Type> BluetoothEvents = new Dictionary<BluetoothEvent, Type>()
        {
           {BluetoothEvent.DevicesFound, typeof(List<BluetoothConnection>)},
            {BluetoothEvent.DeviceFound, typeof(BluetoothConnection)},
             {BluetoothEvent.ScanningStopped, typeof(bool) } ,
            {BluetoothEvent.DeviceConnected, typeof(BluetoothConnection)},
            {BluetoothEvent.DeviceDisconnected, typeof(BluetoothConnection)} ,
            {BluetoothEvent.DataReceived, typeof(byte[]) },
            {BluetoothEvent.BluetoothEnabled, typeof(bool) },
            {BluetoothEvent.SocketConnectionFailed, typeof(bool) },
            {BluetoothEvent.SocketConnectionSuccess, typeof(BluetoothConnection) }

        };
        /// <summary>
        /// Reset connection event
        /// </summary>
        public static bool ResetEventHandlers(string name)
        {
            // Only five events are cleared; DeviceFound, BluetoothEnabled, SocketConnectionFailed
            // and SocketConnectionSuccess keep their subscribers.
            try
            {
                DevicesFound = null;
                ScanningStopped = null;
                DeviceConnected = null;
                DeviceDisconnected = null;
                DataReceived = null;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Set only when a SocketConnectionSuccess event is raised, to that event's data. The
        /// Android implementation reads it to pick the read routine for the adapter type.
        /// </summary>
        internal static BluetoothConnection ConnectedDevice { get; set; }

        /// <summary>
        /// Bluetooth Emum for specific event type
        /// </summary>
        internal enum BluetoothEvent
        {
            DevicesFound, DeviceFound, ScanningStopped, DeviceConnected, DeviceDisconnected, DataReceived, BluetoothEnabled, BluetoothDisabled, SocketConnectionFailed, SocketConnectionSuccess
        };

        /// <summary>
        /// Reading this forces the lazy factory to run on first use; it is true whenever the chosen
        /// singleton is not null.
        /// </summary>
        public static bool IsSupported => implementation.Value == null ? false : true;
        /// <summary>
        /// Current API reference to the cross bluetooth
        /// </summary>
        public static ICrossBluetooth Current
        {
            get
            {
                // UseMock is checked on every access, so switching it takes effect for later calls
                // to Current.
                if (CrossBluetooth.UseMock == true)
                    return CrossBluetoothMock.Instance;
                var ret = CrossBluetoothImplementation.Instance;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        private static ICrossBluetooth CreateCrossBluetooth()
        {
            if (CrossBluetooth.UseMock == true)
                return CrossBluetoothMock.Instance;
            return CrossBluetoothImplementation.Instance;
        }
        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }

        /// <summary>
        /// Raises the native events.
        /// </summary>
        /// <param name="btEvent"></param>
        /// <param name="data"></param>
        /// <param name="ex"></param>
        /// <param name="errormessage"></param>
        /// <param name="isSuccess"></param>
        internal static void RaiseBluetoothEvent(BluetoothEvent btEvent, object data, Exception ex = null, string errormessage = "", bool isSuccess = true)
        {
            object convertedData = null;
            // A read routine hands over its whole response; the event carries its bytes.
            if (data is ApiResponse<byte[]> response)
                data = response.Data;

            // Convert.ChangeType returns a value that already has the target type unchanged, and
            // converts IConvertible values such as an int to bool. A null payload is left null, so
            // the response carries no data.
            if (data != null)
                convertedData = Convert.ChangeType(data, BluetoothEvents[btEvent]);

            // Builds the closed ApiResponse type from the table at runtime, for example
            // ApiResponse of bool for ScanningStopped, and creates it with its parameterless
            // constructor.
            var responseType = typeof(ApiResponse<>).MakeGenericType(BluetoothEvents[btEvent]);
            object instance = Activator.CreateInstance(responseType);

            var commandIdProperty = responseType.GetProperty("CommandId");
            var errorMessageProperty = responseType.GetProperty("ErrorMessage");
            var dataProperty = responseType.GetProperty("Data");
            var exceptionProperty = responseType.GetProperty("Exception");
            var successProperty = responseType.GetProperty("IsSuccess");

            // Properties are set by name through reflection, and the null-conditional calls skip
            // any name the type lacks. CommandId is always empty for events, unlike direct write
            // responses, which copy the request's id.
            commandIdProperty?.SetValue(instance, string.Empty);
            errorMessageProperty?.SetValue(instance, errormessage);
            dataProperty?.SetValue(instance, convertedData);
            exceptionProperty?.SetValue(instance, ex);
            successProperty?.SetValue(instance, isSuccess);


            // The cast in each case matches the table entry for that kind. Handlers always receive
            // a fresh object as sender rather than the backend.
            switch (btEvent)
            {
                case BluetoothEvent.DevicesFound:
                    DevicesFound?.Invoke(new object(), (ApiResponse<List<BluetoothConnection>>)instance);
                    break;
                case BluetoothEvent.DeviceFound:
                    DeviceFound?.Invoke(new object(), (ApiResponse<BluetoothConnection>)instance);
                    break;
                case BluetoothEvent.ScanningStopped:
                    ScanningStopped?.Invoke(new object(), (ApiResponse<bool>)instance);
                    break;
                case BluetoothEvent.DeviceConnected:
                    DeviceConnected?.Invoke(new object(), (ApiResponse<BluetoothConnection>)instance);
                    break;
                case BluetoothEvent.DeviceDisconnected:
                    DeviceDisconnected?.Invoke(new object(), (ApiResponse<BluetoothConnection>)instance);
                    break;
                case BluetoothEvent.DataReceived:
                    DataReceived?.Invoke(new object(), (ApiResponse<byte[]>)instance);
                    break;
                case BluetoothEvent.BluetoothEnabled:
                    BluetoothEnabled?.Invoke(new object(), (ApiResponse<bool>)instance);
                    break;
                case BluetoothEvent.SocketConnectionFailed:
                    SocketConnectionFailed?.Invoke(new object(), (ApiResponse<bool>)instance);
                    break;
                case BluetoothEvent.SocketConnectionSuccess:
                    // ConnectedDevice is stored before handlers run, so a handler can already
                    // write to the device through the implementation.
                    ConnectedDevice = ((ApiResponse<BluetoothConnection>)instance).Data;
                    SocketConnectionSuccess?.Invoke(new object(), (ApiResponse<BluetoothConnection>)instance);
                    break;
            }
        }
    }
}
