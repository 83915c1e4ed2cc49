namespace Plugin.CrossBluetooth.Shared.Classes.Models
{
    public class BluetoothConfig
    {
        #region Bluetooth Characteristics Models

        /// <summary>
        /// The RX characteristic_ write without response.
        /// Using this characteristic we Send data SoC -> Ble
        /// </summary>
        public const string RxCharacteristic_WriteWithoutResponse = "8b00ace7-eb0b-49b0-bbe9-9aee0a26e1a3";
        /// <summary>
        /// The tx credits characteristic_ read write.
        /// Using this characteristic we set up transmit credit from SoC-> Ble
        /// Meantime the RxCreditsCharacteristic_ReadNotify Is used to see the availability of the credit . 
        /// </summary>
        public const string TxCreditsCharacteristic_ReadWrite = "ba04c4b2-892b-43be-b69c-5d13f2195392";
        /// <summary>
        /// The tx characteristic_ notify only.
        /// Using this characteristic we receive data from Ble -> SoC
        /// </summary>
        public const string TxCharacteristic_NotifyOnly = "0734594a-a8e7-4b1a-a6b1-cd5243059a57";
        /// <summary>
        /// The rx credits characteristic_ read notify.
        /// Using this characteristic we can see the number of credit left to to send data further.
        /// When this credit is 0, no data transmission can happen until we reset using the TxCreditCharacteristic_ReadWrite
        /// </summary>
        public const string RxCreditsCharacteristic_ReadNotify = "e06d5efb-4f4a-45c0-9eb1-371ae5a14ad4";
        #endregion


        public int BluetoothResponseTimeout { get; set; }
        public string SPP_ProfileUUID { get; set; }
        public string[] FilterScannedDeviceBy { get; set; }

        public const string InlinePlugPrefix = "E30446";
        public const string MultiPlugPrefix = "E30484";
    }
}
