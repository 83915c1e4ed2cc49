namespace Plugin.CrossBluetooth.Shared.Classes.Constants
{
    internal class Constants
    {
        internal const int IoTHeaderBytesLength = 12;
        internal const int HeaderBytesLengthForInlinePlug = 5;

        //The internal class dealing with android and her capabilities
        public class Android
        {
            internal const int MaxSocketConnectionRetries = 3;
            internal const int MaxBluetoothReceiveBufferSize = 5000;
        }

        //The internal class dealing with iOS and her capabilities
        public class iOS
        {
            public const string BlePlugMaxBytesCapacityInHex = "0x8300";
            public const int BlePlugMaxBytesCapacityInDecimal = 128;
            public static byte[] BlePlugMaxBytesAsByteArray => new byte[]{ BlePlugMaxBytesCapacityInDecimal };
        }

    }
}
