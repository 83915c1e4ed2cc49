/*
 * Sends a plug command over Bluetooth and turns the plug's reply bytes back into event args.
 * SendCommandToPlug serializes an ICommandRequest to JSON, wraps it in an ApiRequest and writes it
 * through PlugCommandApi.CrossBluetooth, returning the raw reply as a CommandResult.
 * ExtractResponseResult then decodes those bytes into a Latin-1 string with DecodeJson and picks a
 * parser by command: ParseJsonResponse for plain value replies, or a DecodeAndShow method for
 * recording status, recording parameters and live process data. The single object from Instance
 * holds only the encoding, and parsers that catch exceptions log them to the console and return
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Constants;
using PlugCommandApi.Enums;
using PlugCommandApi.Interfaces;

namespace PlugCommandApi.Classes.BTPlug
{
    /// <summary>
    /// A dispatcher that handles sending a command and receiving response
    /// Depends heavily on ( RuntimePlatform,CrossBluetooth )
    /// </summary>
    internal class BtCommandDispatcher
    {
        /// <summary>
        /// ISO-8859-1 maps each byte 0 to 255 to the character with the same code, so DecodeJson
        /// gets exactly one char per reply byte and no byte is rejected.
        /// </summary>
        private Encoding _extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");


        /// <summary>
        /// Private so that the only way to get an object is through Instance.
        /// </summary>
        private BtCommandDispatcher()
        {


        }
        /// <summary>
        /// Set on the first read of Instance and handed out on every read after that.
        /// </summary>
        private static BtCommandDispatcher _instance;

        private static object _lockObject = new object();

        /// <summary>
        /// Gets the singleton instance of the BtCommandDispatcher
        /// Will always create a new instance if being called for the first time
        /// </summary>
        internal static BtCommandDispatcher Instance
        {
            get
            {
                // Created lazily on first access; later reads return the same object.
                if (_instance == null)
                {
                    lock (_lockObject)
                    {
                        _instance = new BtCommandDispatcher();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Dispatches a command to the plug, returns the result enclosed in a CommandResult object
        /// </summary>
        /// <param name="command"></param>
        /// <param name="btPlugCommandEnum"></param>
        /// <returns></returns>
        internal async Task<CommandResult> SendCommandToPlug(ICommandRequest command, BtPlugCommandEnum btPlugCommandEnum)
        {
            try
            {
                // The public fields of the request class become the JSON keys, e.g. adr, code, cid
                // and data for JsonRequestWithData.
                var serialValue = Newtonsoft.Json.JsonConvert.SerializeObject(command);
                Console.WriteLine(serialValue);

                // Commandid carries the enum member's name, e.g. "GetSWVersion", not its numeric
                // value.
                var writeRequest = new ApiRequest
                {
                    Commandid = btPlugCommandEnum.ToString(),
                    Timeout = 10,//We are using a timeout of 10 secs, because some commands takes some time to execute, so this time should not be less than 10
                };

                // The serialized JSON is packed into DataToWrite only when running on Android; IoT
                // core requests use the header variant of the Util conversion, all others the
                // plain one.
                if (PlugCommandApi.RuntimePlatform == RuntimePlatform.Android)
                {
                    var jsonRequest =
                        btPlugCommandEnum == BtPlugCommandEnum.IoTCoreRequest 
                        ? Util.ConvertStringToPlugCompatibleByteArrayUsingIoTHeader(serialValue)
                        : Util.ConvertStringToPlugCompatibleByteArray(serialValue);
                    writeRequest.DataToWrite = jsonRequest;//Set the url to write
                }
                
                // Awaits the write through the Bluetooth plugin set on PlugCommandApi; the
                // returned object carries the reply bytes, the error message and the success
                // state.
                var writeResponse = await PlugCommandApi.CrossBluetooth.WriteDataToConnectedDeviceWithoutRaisingEvent(writeRequest);

                // The reply's Data bytes become ResponseBytes, which ExtractResponseResult later
                // decodes.
                return new CommandResult { ErrorMessage = writeResponse.ErrorMessage, IsSuccess = writeResponse.IsSuccess, ResponseBytes = writeResponse.Data };
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // A thrown exception yields null, which ExtractResponseResult turns into a result
                // with HasError set.
                return null;
            }
         

        }

        /// <summary>
        /// Decode a blue tooth response to get a json response
        /// </summary>
        /// <param name="responseBytes"></param>
        /// <returns></returns>
        internal string DecodeJson(List<byte> responseBytes)
        {
            try
            {
                // Null or empty input skips decoding and falls through to string.Empty.
                if (responseBytes != null && responseBytes.Any())
                {
                    var str = "";
                    foreach (var responseByte in responseBytes)
                    {
                        // Each byte is decoded on its own; with Latin-1 this gives the same text
                        // as decoding the whole list at once, e.g. bytes 0x7B 0x7D give "{}".
                        str = str + _extendedAsciiEncoding.GetString(new byte[] { responseByte });

                    }
                    return str;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
            


            // Reached for null or empty input, or when decoding throws.
            return string.Empty;
        }


        /// <summary>
        /// Parse a json response string returned from the plug
        /// </summary>
        /// <param name="jsonResponse"></param>
        /// <returns></returns>
        internal CommandResponseEventArgs ParseJsonResponse(string jsonResponse)
        {
            try
            {
                // Logging is skipped for blank input, but deserialization still runs on it.
                if (!String.IsNullOrWhiteSpace(jsonResponse))
                    System.Console.WriteLine(jsonResponse);

                // Expects a reply shaped like JsonResponse: adr, code, cid and a data object whose
                // value is a string.
                JsonResponse Event = JsonConvert.DeserializeObject<JsonResponse>(jsonResponse);

                if (Event == null)
                    return null;



                // Only data.value is returned; code, cid and adr are dropped. An explicit null
                // data in the JSON makes this access throw, and the catch returns null.
                return new CommandResponseEventArgs {ContentType = EventContentType.Unit, Content = Event.data.value};
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Parses replies whose data is an arbitrary JSON object, keeping the whole object plus
        /// code, cid and adr instead of a single value string.
        /// </summary>
        internal IoTCommandResponseEventArgs ParseMultJsonResponse(string jsonResponse)
        {
            try
            {
                var Event = JsonConvert.DeserializeObject<MultiPlugJsonResponse>(jsonResponse);

                if (Event == null)
                    return null;

                // An error is flagged only when data is missing and the code is not 200: code 404
                // with no data gives true, code 200 with no data gives false, and code 500 with
                // data present gives false.
                var hasError = Event.data == null && Event.code != (int)IoTCoreResponseStatus.Ok;


                // The code is cast straight to IoTCoreResponseStatus, so a number not defined in
                // that enum is kept as its raw value.
                return new IoTCommandResponseEventArgs
                {
                    ContentType = EventContentType.Unit,
                    Content = Event.data,
                    ResponseCode = Event.code,
                    HasError = hasError,
                    CommandId = Event.cid,
                    RequestAddress = Event.adr,
                    IoTCoreResponseStatus = (IoTCoreResponseStatus)Event.code
                };
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }




            return null;
        }

        /// <summary>
        /// Decode a json data to a command Response object, with an index property, which can be used to identify the command.
        /// This method is used when we want to send multiple commands with just one method call, uses to return the index of the operation done
        /// </summary>
        /// <param name="jsonResponse"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        internal CommandResponseEventArgs ParseJsonResponseForDeviceInformation(string jsonResponse, int index)
        {
            // Same parse as ParseJsonResponse but with no try/catch, so a reply that fails to
            // deserialize throws to the caller.
            if (!String.IsNullOrWhiteSpace(jsonResponse))
                System.Console.WriteLine(jsonResponse);

            JsonResponse Event = JsonConvert.DeserializeObject<JsonResponse>(jsonResponse);

            if (Event == null)
                return null;



            // index is copied into CurrentIndex so a caller sending several commands in one call
            // can match each reply to its request.
            return new CommandResponseEventArgs { ContentType = EventContentType.Unit, Content = Event.data.value, CurrentIndex = index };
        }


        internal CommandResponseEventArgs DecodeAndShowStartStopRecording(string jsonResponse)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(jsonResponse))
                    Console.WriteLine(jsonResponse);

                JsonResponse Event = JsonConvert.DeserializeObject<JsonResponse>(jsonResponse);

                if (Event == null)
                    return null;

                // The first byte of this array holds the recording state code.
                var byteValue = Util.ToByteArray(Event.data.value);

                // InitRecord is the result for any first byte not matched below.
                var recordingStatus = PlugRecordingParametersEnum.InitRecord;

                // Matched codes: 4 Recording, 5 RecordAvailable, 6 Off, 255 EepromErrorState; e.g.
                // a first byte of 5 yields RecordAvailable, while 0 or 9 stay InitRecord. An empty
                // array throws here and the catch returns null.
                switch (byteValue[0])
                {
                    case (byte)PlugRecordingParametersEnum.Recording:
                        recordingStatus = PlugRecordingParametersEnum.Recording;
                        break;
                    case (byte)PlugRecordingParametersEnum.RecordAvailable:
                        recordingStatus = PlugRecordingParametersEnum.RecordAvailable;
                        break;
                    case (byte)PlugRecordingParametersEnum.Off:
                        recordingStatus = PlugRecordingParametersEnum.Off;
                        break;
                    // 255 is not an enum value, so it is matched as a literal and mapped to
                    // EepromErrorState (8).
                    case 255:
                        recordingStatus = PlugRecordingParametersEnum.EepromErrorState;
                        break;

                    default:
                        break;
                }

                // Content is the enum value itself, not a string.
                return new CommandResponseEventArgs { Content = recordingStatus, Command = BtPlugCommandEnum.GetStartStopRecording, ContentType = EventContentType.Unit };


            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }

        internal CommandResponseEventArgs DecodeAndShowRecordingParameter(string jsonResponse)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(jsonResponse))
                    Console.WriteLine(jsonResponse);

                JsonResponse Event = JsonConvert.DeserializeObject<JsonResponse>(jsonResponse);

                if (Event == null)
                    return null;

                // At least nine bytes are read: 0 to 3 sample rate, 4 to 7 sample time, 8 the
                // stop-on-full flag; a shorter array throws and the catch returns null.
                var byteValue = Util.ToByteArray(Event.data.value);

                //Sample Rate is 4 bytes
                var sampleRateBytes = new byte[4];

                sampleRateBytes[0] = byteValue[0];
                sampleRateBytes[1] = byteValue[1];
                sampleRateBytes[2] = byteValue[2];
                sampleRateBytes[3] = byteValue[3];

                //Sample Time is 4 bytes

                var sampleTimeBytes = new byte[4];
                sampleTimeBytes[0] = byteValue[4];
                sampleTimeBytes[1] = byteValue[5];
                sampleTimeBytes[2] = byteValue[6];
                sampleTimeBytes[3] = byteValue[7];


                // Bytes are combined most significant first: 00 00 03 E8 gives 0x3E8 = 1000. The
                // shifts run in int, so a first byte of 0x80 or more gives a negative number.
                string sampleRate = ((sampleRateBytes[0] << 24) + (sampleRateBytes[1] << 16) + (sampleRateBytes[2] << 8) + sampleRateBytes[3]).ToString();

                string sampleTime = ((sampleTimeBytes[0] << 24) + (sampleTimeBytes[1] << 16) + (sampleTimeBytes[2] << 8) + sampleTimeBytes[3]).ToString();

                // Any non-zero byte reads as true, zero as false.
                bool shouldStopRecordingWhenMemoryFull = Convert.ToBoolean(byteValue[8]);

                var content = new GetRecordingParameterResponse
                {
                    SampleRate = sampleRate,
                    SampleTime = sampleTime,
                    ShouldStopRecordingWhenMemoryFull = shouldStopRecordingWhenMemoryFull,


                };

                // The parameters go out as a serialized GetRecordingParameterResponse, marked
                // Complex so the receiver knows Content must be deserialized.
                return new CommandResponseEventArgs { Content = JsonConvert.SerializeObject(content), Command = BtPlugCommandEnum.GetRecordingParameter, ContentType = EventContentType.Complex };

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return null;
        }

        internal CommandResponseEventArgs DecodeAndShowProcessData(string jsonResponse)
        {
            if (!String.IsNullOrWhiteSpace(jsonResponse))
                Console.WriteLine(jsonResponse);

            // This parser has no try/catch; a reply that fails to deserialize throws to the
            // caller.
            JsonResponse Event = JsonConvert.DeserializeObject<JsonResponse>(jsonResponse);

            if (Event == null)
                return null;
            var pid = Event.data.value;//We are getting pid bytes instead of a byte array, so no need to pass it to the util.touInt32

            return new CommandResponseEventArgs { Command = BtPlugCommandEnum.GetLiveProcessData, Content = pid, ContentType = EventContentType.Unit };
        }



        /// <summary>
        /// Turns a CommandResult into event args: decodes the reply bytes, then picks a parser by
        /// command.
        /// </summary>
        internal static CommandResponseEventArgs ExtractResponseResult(CommandResult response, BtPlugCommandEnum btPlugCommand)
        {
            //Check if there is a response, if not don't bother extracting anything
            try
            {

                // A null result comes from a failed or thrown write in SendCommandToPlug and is
                // reported as an error object, not as null.
                if (response == null)
                    return new CommandResponseEventArgs { HasError = true };


                // The static method reaches the instance parsers through the shared object.
                var cmdDispatcher = Instance;

                var jsResponse = cmdDispatcher.DecodeJson(response?.ResponseBytes?.ToList());

                // A blank decoded reply, such as from missing or empty ResponseBytes, returns null
                // instead of an error flag.
                if (!String.IsNullOrWhiteSpace(jsResponse))
                {
                    switch (btPlugCommand)
                    {

                        //All these below are of the JsonResponse type
                        case BtPlugCommandEnum.GetSWVersion:
                        case BtPlugCommandEnum.GetHWVersion:
                        case BtPlugCommandEnum.GetSerialNumber:
                        case BtPlugCommandEnum.GetVendorID:
                        case BtPlugCommandEnum.GetVendorText:
                        case BtPlugCommandEnum.GetProductName:
                        case BtPlugCommandEnum.GetProductText:
                        case BtPlugCommandEnum.GetPlugName:
                        case BtPlugCommandEnum.SetPlugName:

                        case BtPlugCommandEnum.SetStartStopRecording:

                        case BtPlugCommandEnum.GetStoredDataInfo:
                        case BtPlugCommandEnum.GetStoredData:
                        case BtPlugCommandEnum.SetResetStoredData:

                        case BtPlugCommandEnum.SetFactoryReset:

                        case BtPlugCommandEnum.IOLinkReadAcyclic:
                        case BtPlugCommandEnum.GetActiveEvents:
                        case BtPlugCommandEnum.GetIOLinkStatus:
                            // All these commands share the JsonResponse shape, so their data.value
                            // string is passed through unchanged.
                            return cmdDispatcher.ParseJsonResponse(jsResponse);


                        case BtPlugCommandEnum.GetStartStopRecording:
                            return cmdDispatcher.DecodeAndShowStartStopRecording(jsResponse);


                        case BtPlugCommandEnum.GetLiveProcessData:
                            return cmdDispatcher.DecodeAndShowProcessData(jsResponse);


                        //Get the value as byte array
                        case BtPlugCommandEnum.GetRecordingParameter:
                            return cmdDispatcher.DecodeAndShowRecordingParameter(jsResponse);


                        case BtPlugCommandEnum.GetTimeStamp:
                        case BtPlugCommandEnum.SetTimeStamp:
                        case BtPlugCommandEnum.SetRecordingParameter:
                        case BtPlugCommandEnum.GetKnownDeviceParameter:

                        case BtPlugCommandEnum.SetSecurityPassword:

                        case BtPlugCommandEnum.GetPDIn:
                        case BtPlugCommandEnum.GetPDOut:
                        case BtPlugCommandEnum.GetIOLinkMode:
                        case BtPlugCommandEnum.GetPQIIn:
                        case BtPlugCommandEnum.GetPQIOut:
                            // These commands, and any command not listed, leave the switch with no
                            // parser and end with null.
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Reached for blank replies, commands without a parser, and exceptions from parsers
            // that throw instead of catching, such as DecodeAndShowProcessData.
            return null;
        }



    }
}
