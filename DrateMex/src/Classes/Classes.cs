/*
 * Declares shared enums, a timestamp struct and callback interfaces in nested namespaces for
 * recording, stored-data parsing, firmware update and parameter reading and writing. The
 * interfaces are contracts only: a reader or writer gets a list of parameter DTOs plus a callback,
 * and reports start, progress, finish or error through that callback. UITheme and AppState here
 * repeat the names and values of enums in DrateMex.Models, so code importing both namespaces must
 * qualify them.
 */
using System;
using System.Collections.Generic;

namespace DrateMex.Classes
{
    public enum EntryWidthEnum
    {
        Full,
        Half
    }

    public enum UITheme
    {
        Bright = 0,
        Dark = 1
    }

    public enum AppState
    {
        Unknown = 0,
        NotAvailable = 1,
        Running = 2,
        NotRunning = 3
    }

    public enum ArchitectureFlowType
    {
        GENERIC = 1,
        CUSTOM = 2,
        TEMPLATE = 3
    }

    public enum EventContentType
    {
        Unit = 0,
        Complex = 1
    }

    /// <summary>
    /// This enum has no access modifier, so it is internal to this assembly, and so is
    /// SampleRateEnum below.
    /// </summary>
    enum SampleTimeEnum
    {
        Minute = 0,
        Hour = 1,
        Day = 2
    }

    enum SampleRateEnum
    {
        Millisecond = 0,
        Second = 1,
        Minute = 2
    }

    namespace RecordingClasses
    {
        /// <summary>
        /// The same members are declared again in BTPlug.StorageParser, but the two are distinct
        /// types, so using one where the other is expected needs a cast.
        /// </summary>
        public enum IOL_Datatype
        {
            OctetStringT,
            BooleanT,
            UIntegerT,
            IntegerT,
            Float32T
        }
    }

    namespace BTPlug.StorageParser
    {
        /// <summary>
        /// Members follow the order of the fields they name: two sector-number bytes, two
        /// byte-count bytes, the sector bytes, then two CRC bytes. Their values run from 0 to 6.
        /// </summary>
        public enum StorageState
        {
            Expect_SectorNrByte1,
            Expect_SectorNrByte2,
            Expect_NrBytesByte1,
            Expect_NrBytesByte2,
            Expect_SectorBytes,
            Expect_CRCByte1,
            Expect_CRCByte2
        }

        public enum IOL_Datatype
        {
            OctetStringT,
            BooleanT,
            UIntegerT,
            IntegerT,
            Float32T
        }

        public enum JSON_State
        {
            Default,
            StoredData
        }

        public enum eDataObjectType
        {
            ProcessData,
            Event,
            TimeStamp,
            Undervoltage,
        }

        public enum eTimestampType
        {
            TS_START_RECORD,
            TS_START_DEV_POW_FAILURE,
            TS_UNDERVOL_END,
            TS_IO_CON_LOST,
            TS_IO_PREOP,
            TS_IO_OPERATE,
            TS_IO_EVENT,
            TS_STOP_RECORD,
            /// <summary>
            /// The first eight members count from 0 to 7, and these two are fixed at 100 and 255.
            /// Members appended after TS_STOP_RECORD therefore take 8 onward without clashing until
            /// 100.
            /// </summary>
            TS_CALCULATED = 100,
            TS_NO_TYPE = 255
        };

        /// <summary>
        /// As a value type, assignment copies both fields. A default instance has Type
        /// TS_START_RECORD, because that member is 0, and dateTime at DateTime.MinValue.
        /// </summary>
        public struct RECORD_TIME_STAMP
        {
            public eTimestampType Type;
            public System.DateTime dateTime;
        }
    }

    namespace FirmwareUpdate
    {
        /// <summary>
        /// This enum is internal, with PreInstall at 0 and each later member one higher, so GetType
        /// is 10. Inserting or reordering members shifts the numbers of all those after the change.
        /// </summary>
        enum FirmwareUpdateCommands
        {
            PreInstall = 0,
            Install,
            GetFirmwareSize,
            GetFirwareMaxSize,
            FirmwareStreamSet,
            StartStreamSet,
            GetChunkSize,
            GetCRC,
            GetInstallStatus,
            GetVersion,
            GetType
        }

        namespace Interface
        {
            /// <summary>
            /// Every member returns void, so a version, status or chunk size is never handed back
            /// as a return value. ValidateCRC alone takes an argument, the CRC as a string.
            /// </summary>
            interface IIoTFirmwareUpdate
            {
                void PreInstall();

                void Install();

                void GetFirmwareVersion();

                void GetInstallStatus();

                void StartStreamSet();

                void ValidateCRC(string crcvalue);

                void GetChunkSize();

                void StartBlobStream();
            }
        }
    }

    namespace ParameterizationConfiguration
    {
        using DrateMex.Interfaces;
        using DrateMex.Models;
        using DrateMex.POC_Area.PageModels;
        using System.Collections.Generic;

        public interface IParameterConfigurationSingleton
        {
            void DeInitSingleton();
            List<DrateMex.Classes.ParameterizationConfiguration.ConfigurationStep> ConfigurationSteps { get; }
            List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceParameterExchangeDto> GetExchangeDtos(string vendorId, string deviceId, string productId);
            List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceParameterExchangeDto> GetParameterExchangeDtos(string vendorId, string deviceId, string productId);
            /// <summary>
            /// This takes the same three ids as the two getters above, and
            /// includeNonDirtyParameters is false when omitted.
            /// </summary>
            List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceParameterExchangeDto> GetParameterExchangeDtosForJSOnBuilder(
                string vendorId, string deviceId, string productId, bool includeNonDirtyParameters = false);
            void ResetParameterValues();
            void ResetValues();
        }

        public interface IResponseDataListener
        {
            /// <summary>
            /// A response arrives as a ResponseModel, while a failure is reported only by the
            /// command name.
            /// </summary>
            void OnResponseDataReceived(ResponseModel response);
            void OnError(string commandName);
        }

        /// <summary>
        /// These are the same callbacks as Interfaces.IGenericParameterReaderWriter, except that a
        /// finished read delivers a string isFor with ProcessParameterModel entries instead of
        /// parameter DTOs.
        /// </summary>
        public interface IParameterValuesReaderAndWriter
        {
            void StartedReadingParameterValues();
            void StartedWritingParameterValues();
            void FinishedReadingParameterValues(string isFor, List<CockpitProcessValuePage.ProcessParameterModel> processParameterModels);
            void FinsihedWritingParameterValues();
            void OnProgressUpdated(int progress);
            void OnErrorOcurred(ErrorCodes error);
        }
    }

    namespace GenericParameterization
    {
        public interface IGenericParameterReaderWriterClass
        {
            void DisposeObservers();

            void OnError(string commandName);

            ParameterizationConfiguration.ConfigurationStep GetConfigurationStep(string id, string name);
            DrateMex.Models.CustomDeviceParameterEditEntryDto GetParameterEditEntryDto(Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceParameterEditEntryDto deviceParameter, int indexOfStep);

            DrateMex.Interfaces.IGenericParameterReaderWriter GenericParameterReaderWriter { get; set; }

            void ReadParameterValues(
                List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceParameterExchangeDto> parameterExchangeDtos,
                List<string> deviceCapabilities, Interfaces.IGenericParameterReaderWriter callback);

            /// <summary>
            /// ignoreBlockParameterization is false when omitted. Reads and writes both take the
            /// DTO list, the device capabilities and the callback to report to.
            /// </summary>
            void WriteParameterValues(
                List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceParameterExchangeDto> parameterExchangeDtos,
                List<string> deviceCapabilities, Interfaces.IGenericParameterReaderWriter callback, bool ignoreBlockParameterization = false);

            void CancelRead();
        }
    }

    namespace ParameterizationConfiguration.CommandTypes
    {
        public enum CommandTypeEnum
        {
            READ,
            WRITE
        }
    }
} 
