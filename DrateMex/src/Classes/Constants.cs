/*
 * Collects the values that the rest of the program shares: storage and messaging keys, Bluetooth
 * identifiers and timings, device IDs, file and resource names. Nearly every member is a const or
 * a static readonly string. The exception is IoddFinderUrl, which is set once from an environment
 * variable when the type initializes and can be reassigned later, because it has a public setter.
 * Const values are copied into the calling code when it compiles, while the static readonly fields
 * and the property are read at run time.
 */
using System.Collections.Generic;

namespace DrateMex.Classes
{
	/// <summary>
	/// The class can be instantiated, but every member is static, so an instance holds nothing.
	/// </summary>
	public class Constants
	{
        /// <summary>
        /// The first entry has the same text as MultiPlugPrefix, but the two are separate literals,
        /// so editing one does not change the other.
        /// </summary>
        public static readonly List<string> SupportedMultiPlugPrefixes = new List<string> { "E30484", "E30499", "M33379", "EIO230", "EIO330" };
        public const string SharedFileName = "PlugConfig";

        // IODDfinder service; IODDFINDER_URL points it elsewhere (e.g. a server on this machine)
        public static string IoddFinderUrl { get; set; } = System.Environment.GetEnvironmentVariable("IODDFINDER_URL") ?? "https://ioddfinder.io-link.com";

        // Inline & multi-plug prefix
        public const string InlinePlugPrefix = "E30446";
        /// <summary>
        /// This value also appears as the first entry of SupportedMultiPlugPrefixes.
        /// </summary>
        public const string MultiPlugPrefix = "E30484";

        // valid credentials for IODD Download
        public const string IoddParserUserName = "example-mobile-user";
        public const string IoddParserPassword = @"<IODD_PARSER_PASSWORD>";

        public const string IOLinkDevice = "IO-Link Device";

        public const string ExcelMacroFileName = "Data evaluation 2019-08-01.xlsb";
        public const string PDFFileName = "manual_V1_2_en.pdf";

        // Firmware files for multiAdapter, plugins and IODD Files
        public const string FirmwareFileBTAdapter = "zennetra_electronic_gmbh-EIO330.V0.20-20210113.bin";
        
        // SPP stands for serial port profile, defacto standard for IOT type device(any device except tablet/phone)
        public const string PlugUUID_SPP = "00001101-0000-1000-8000-00805f9b34fb";

        #region Secure Storage Key

        /// <summary>
        /// If one of these key strings is changed, values already saved under the old text are no
        /// longer found under the new one.
        /// </summary>
        public const string IoddSuccessfulDownloadInfoKey = @"IoddSuccessfulDownloadInfo";

        public const string NameChangedBTListKey = @"NameChangedBTList";

        public const string ConnectedAdapterInfoKey = @"ConnectedAdapterInfo";

		public const string KeyBluetoothScanning = @"BluetoothScanning";

		public const string KeyConnectedBluetoothUuid = @"ConnectedBluetoothUuid";
		#endregion

		/// <summary>
		/// Stored as text, so it only matches another string that is exactly "310", with no padding
		/// or numeric conversion.
		/// </summary>
		public const string ZennetraVendorId = "310";

		public const string KeyBluetoothDisconnectionMessage = @"BluetoothDisconnected";

		public const string KeyFocusOnVendorIdEntryMessage = @"FocusOnVendorIdEntryMessage";

		#region MessagingCenter Key
        /// <summary>
        /// Unlike the const members, these are static readonly, so they cannot be used as switch
        /// case labels or attribute arguments.
        /// </summary>
        public static readonly string MessagingKeyCustomKeyboardText = @"CustomKeyboardText";
        public static readonly string MessagingKeyDeviceIOLinkError = @"DeviceIOLinkError";

        public static readonly string MessagingKeyUpdateProcessStatus = @"UpdateProcessStatus";

        public static readonly string MessagingKeyIODDNotAvailable = @"IODDNotAvailable";

        public static readonly string MessagingKeyProcessValuePageBackPressedMessage = @"ProcessValuePageBackPressedMessage";

        public static readonly string MessagingKeyProcessValueDeviceChanged = @"ProcessValueDeviceChanged";

        public static readonly string MessagingKeyDownloadNotification = @"DownloadProgressNotificationMessage";

        public static readonly string MessagingKeyCatalogueDownloadCancel = @"IODDCatalogueDownloadCancelMessage";

        public static readonly string MessagingKeyIODDUpdatePageCancel = @"IODDUpdatePageCancelMessage";

        public static readonly string MessagingkeyStartDownloadingTaskMessage = @"StartDownloadingTaskMessage";

        public static readonly string MessagingKeyStopDownloadingTaskMessage = @"StopDownloadingTaskMessage";

        public static readonly string MessagingKeyStartDownloadAndFetchRecordedDataMessage = @"StartDownloadAndFetchRecordedDataMessage";

        public static readonly string MessagingkeyStopDownloadAndFetchRecordedDataMessage = @"StopDownloadAndFetchRecordedDataMessage";

        public static readonly string MessagingKeyShowFailedMessageAndCloseProgressBarMessage = @"ShowFailedMessageAndCloseProgressBarMessage";

        public static readonly string MessagingkeyShowMessageAndCloseProgressMessage = @"ShowMessageAndCloseProgressMessage";

        /// <summary>
        /// These two hold error text, not message keys, even though they sit inside the messaging
        /// region.
        /// </summary>
        public static readonly string ErrorDeviceIsNotInOperateMode = @"Device is not in operate mode";

        public static readonly string ErrorPDInvalid = @"PDIn Invalid";

        public static readonly string MessagingKeyBTConnectionPageBackPressedMessage = @"BluetoothListPageBackPressedMessage";

        public static readonly string MessagingKeyIODDUpdatePageBackPressedMessage = @"IODDUpdatePageBackPressedMessage";

        public static readonly string MessagingKeyIODDDownloadCloseProgressUpdateStatusMessage = @"IODDDownloadCloseProgressUpdateStatusMessage";
        #endregion MessagingCenter Key

        public const string KeySocketConnectedMessage = @"SocketConnected";

		public const string KeySocketConnectionFailedMessage = @"SocketConnectionFailed";

		public const string KeyDeviceAddedMessage = @"DeviceAdded";


		public const string KeyChangeLanguageMessage = @"ChangeLanguage";

		public const string KeyChangeThemeMessage = @"ChangeTheme";

		public const string KeySwitchToFilesTab = @"SwitchToFilesTab";

		public const string KeySwitchToIoddUpdatePage = @"SwitchToIoddUpdatePage";

		public const string KeyLanguageChoosen = @"LanguageChoosen";

		public const string KeyColorChoosen = @"ColorChoosen";

		public const string KeyEventProcessed = "EventProcessed";

		public const string KeyProcessValueReceived = "ProcessValueReceived";
		/// <summary>
		/// HH is the 24-hour clock, so two in the afternoon prints as 14. The day comes before the
		/// month, and the seconds are always shown.
		/// </summary>
		public const string DisplayDateTimeFormat = "dd-MM-yyyy HH:mm:ss";

		public const string KeyPlugNameReceivedMessage = @"PlugNameReceivedMessage";

		public const string KeyRecordingStatusReceivedMessage = @"RecordingStatusReceivedMessage";

        public const string KeyGoToEventScreenMessage = @"GoToEventScreenMessage";

        public const string LastNameChangedBTDeviceKey = @"LastNameChangedBTDevice";

        /// <summary>
        /// 12000 ms is 12 seconds.
        /// </summary>
        public const int TimeInMsBeforeNextConnection = 12000;

        public const ushort IOLinkDeviceNameCommandIndex = 18;
        /// <summary>
        /// 1000 ms is one second.
        /// </summary>
        public const int TimeInMSforIOLinkStatus = 1000;

        /// <summary>
        /// Any comparison with this is an exact text match, so a process-data string of any other
        /// length or spelling never equals it.
        /// </summary>
        public const string EmptyPDIN = @"000000000000000000000000000000000000000000000000000000000000"; // 30 * 2 = 60 (hex)

        /// <summary>
        /// 1200 ms is 1.2 seconds.
        /// </summary>
        public const int BluetoothScanningTimeoutInMilliseconds = 1200;
        public const string BlePlugMaxBytesCapacityInHex = @"0x8300";
        /// <summary>
        /// Because 128 fits in a byte (0 to 255), this int constant converts implicitly in
        /// BlePlugMaxBytesAsByteArray. A value above 255 would not compile there.
        /// </summary>
        public const int BlePlugMaxBytesCapacityInDecimal = 128;

        //Bluetooth characteristics based on new firmware for plugs
        public const string RxCharacteristic_WriteWithoutResponse = @"8b00ace7-eb0b-49b0-bbe9-9aee0a26e1a3";
        public const string TxCreditsCharacteristic_ReadWrite = @"ba04c4b2-892b-43be-b69c-5d13f2195392";
        public const string TxCharacteristic_NotifyOnly = @"0734594a-a8e7-4b1a-a6b1-cd5243059a57";
        public const string RxCreditsCharacteristic_ReadNotify = @"e06d5efb-4f4a-45c0-9eb1-371ae5a14ad4";

        // Zip file extensions
        public const string XmlFileExtension = @"xml";
        /// <summary>
        /// Both extensions are stored without a leading dot, so any code that builds a file name
        /// has to add the dot itself.
        /// </summary>
        public const string ZipFileExtension = @"zip";

        // Checkbox keys
        public const string IODDCheckBoxKey = @"CheckBoxKey";
        public const string FirmwareUpdateCheckBoxKey = @"FirmwareUpdateCheckBoxkey";

        // Stream state constants
        public const string SSCAngleCalculated = "ANGLECALCULATED";
        /// <summary>
        /// These are upper-case strings compared as plain text, so the case must match exactly.
        /// </summary>
        public const string SSCAngleCalculating = "ANGLECALCULATING";
        public const string SSCPageChanging = "PAGEINDEXCHANGE";
        public const string SSCUpdatedUpdateModel = "SSCUPDATEDUPDATEMODEL";

        // Device IDs for template JSON
        public const int MVQ_DEVICE_ID = 595;
        /// <summary>
        /// Each of these IDs has a matching template path below. The two LR IDs share one path,
        /// LR_JSON_TEMPLATE_PATH.
        /// </summary>
        public const int TCC_DEVICE_ID = 1129;
        public const int TN_DEVICE_ID = 706;
        public const int LR_2050_DEVICE_ID = 479;
        public const int LR_2750_DEVICE_ID = 478;
        public const int VVB_DEVICE_ID = 1367;
        public const int VVB_STATUSA_DEVICE_ID = 1028;
        public const int DTI_DEVICE_ID = 967;

        // Multi adapter device IDs
        public const int MULTI_ADAPTER_DEVICE_ID_M33379 = 1317;
        /// <summary>
        /// The suffixes M33379, EIO330 and EIO230 are the same as three entries in
        /// SupportedMultiPlugPrefixes.
        /// </summary>
        public const int MULTI_ADAPTER_DEVICE_ID_EIO330 = 1313;
        public const int MULTI_ADAPTER_DEVICE_ID_EIO230 = 1243;

        // Breadcrumb constants
        public const int BT_ADAPTOR = 1;
        /// <summary>
        /// Sorted by value, the order is BT_ADAPTOR 1, MASTEROVERVIEW 2, COCKPIT 3. The declaration
        /// order here is different.
        /// </summary>
        public const int COCKPIT = 3;
        public const int MASTEROVERVIEW = 2;

        public const string PositionCheck = "1";

        // This is the minimum version of AL-Master needed for data management service
        public const string ALMasterMinimumVersion = "2.1.16";

        // JSON Template pathes
        public const string TN_JSON_TEMPLATE_PATH = @"DrateMex.Resources.Templates.tn2105_template.json";
        /// <summary>
        /// These follow the .NET embedded-resource naming pattern: the default namespace, then the
        /// folder path with dots in place of slashes, then the file name. Moving a template file or
        /// renaming the namespace therefore changes the name needed to load it.
        /// </summary>
        public const string LR_JSON_TEMPLATE_PATH = @"DrateMex.Resources.Templates.lr2750_template.json";
        public const string TCC_JSON_TEMPLATE_PATH = @"DrateMex.Resources.Templates.tcc1129_template.json";
        public const string MVQ_JSON_TEMPLATE_PATH = @"DrateMex.Resources.Templates.mvq595_template.json";
        public const string VVB_JSON_TEMPLATE_PATH = @"DrateMex.Resources.Templates.vvb001_template.json";
        public const string VVB_STATUSA_JSON_TEMPLATE_PATH = @"DrateMex.Resources.Templates.vvb001_status_a_template.json";
        public const string DTI_JSON_TEMPLATE_PATH = @"DrateMex.Resources.Templates.dti410_template.json";


        // IODD cache folder name
        public const string IODD_Cache_Folder_Name = @"ioddcache";

        /// <summary>
        /// The pattern is anchored at both ends. Group 2 is the fixed vendor prefix, group 3 is a
        /// version made of letters, digits and dots, and group 4 is exactly eight digits. Hyphens
        /// cannot appear inside the version, so they mark where each part ends.
        /// FirmwareFileBTAdapter matches this pattern, with group 3 capturing "EIO330.V0.20".
        /// </summary>
        public const string FirmwareUpdateFileNameRegex = @"(^(zennetra_electronic_gmbh)-([A-Za-z0-9.]*)-(\d{8}).bin$)";

        public const string PasswordBTAdapter = "passwordBTAdapter";
        public const string DatePickerId = "V_Installation_Date";

        /// <summary>
        /// The expression body builds a new one-element array holding 128 on every read. A caller
        /// that changes its copy does not affect what later callers receive.
        /// </summary>
        public static byte[] BlePlugMaxBytesAsByteArray => new byte[] { BlePlugMaxBytesCapacityInDecimal };

      
    }
}
