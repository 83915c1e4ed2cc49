/*
 * Builds a mock device profile by watching request and response JSON traffic, collecting IO-Link
 * parameter reads, process data and events into one shared static object. RecordCommandRequest
 * stores each acyclic read request by its cid. RecordCommandResponse then matches the response to
 * that request and turns it into a parameter entry, so a request must be recorded before its
 * response. GetParameterJson serializes everything collected so far. MockDataReader works the
 * other way, loading a saved profile from an embedded resource.
 */
using DeviceMocks.DeviceClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DeviceMocks
{
    public class DataRecorder
    {

        #region JSON

        /// <summary>
        /// Holds every recorded item for the life of the process; nothing here clears it, so
        /// repeated recordings keep appending.
        /// </summary>
        public static JsonSchema DeviceMockJson { get; set; }
        #endregion

        /// <summary>
        /// The lists are created up front so the record methods can add to them without null
        /// checks.
        /// </summary>
        static DataRecorder()
        {
            DeviceMockJson = new JsonSchema();
            DeviceMockJson.IoLinkParameters = new List<IoLinkParmeter>();
            DeviceMockJson.ProcessValues = new List<string>();
            DeviceMockJson.IoLinkEvents = new List<string>();
        }

        /// <summary>
        /// Pending acyclic reads keyed by cid. Entries are never removed, so a response is matched
        /// against every request seen so far.
        /// </summary>
        public static List<(int CID, int index, int subIndex)> CommandList { get; set; } = new List<(int, int, int)>();
        public static void RecordCommandRequest(string json)
        {
            // Parsing happens outside the try below, so text that is not valid JSON throws to the
            // caller instead of being ignored.
            JObject deviceResponseObj = JsonConvert.DeserializeObject<JObject>(json);

            // The test is a case-insensitive substring match on the raw text, so the word may
            // appear anywhere in the message, not only as a field value.
            if (json.ToLower().Contains("iolreadacyclic"))
            {
                try
                {
                    var code = deviceResponseObj.Value<int>("code");

                    // Only messages with code 10 are stored. A missing data object or field
                    // throws, and the catch drops the message.
                    if (code == 10)
                    {
                        var index = deviceResponseObj["data"].Value<int>("index");
                        var subIndex = deviceResponseObj["data"].Value<int>("subindex");
                        var CID = deviceResponseObj.Value<int>("cid");
                        CommandList.Add((CID,index, subIndex));
                    }
                }
                catch(Exception e)
                { }

            }
        }
        public static void RecordCommandResponse(string json)
        {
            JObject jsonObj = JsonConvert.DeserializeObject<JObject>(json);
            if (json.ToLower().Contains("iolreadacyclic"))
            {
                try
                {
                    // If several requests share a cid, the first one recorded wins. With no match,
                    // FirstOrDefault yields (0, 0, 0), which the Any check below keeps out of the
                    // list.
                    var data = CommandList.FirstOrDefault(x => x.CID == jsonObj.Value<int>("cid"));
                    var value = jsonObj["data"].Value<string>("value");
                    if (CommandList.Any(x => x.CID == jsonObj.Value<int>("cid")))
                    DeviceMockJson.IoLinkParameters.Add(new IoLinkParmeter()
                    {
                        Index = data.index,
                        Subindex = data.subIndex,
                        Value = value
                    });
                }
                catch(Exception e)
                { }
            }
            // Text containing "iolinklbevent" does not contain "iolinkevent", so these two
            // branches never both fire for the same message.
            if (json.ToLower().Contains("iolinklbevent"))
            {
                try
                {
                    var data = jsonObj["data"];
                    // These returns leave the whole method, not just this branch, so the event
                    // check below is skipped for such messages.
                    if (data == null)
                        return ;

                    // Only process data from port 2 is captured, and its value is stored as JSON
                    // text via ToString.
                    var port2Data = data["payload"]["/iolinkmaster/port[2]/iolinkdevice/pdin"];
                    if (port2Data == null)
                        return ;

                    var code = port2Data["code"];
                    var value = port2Data["data"];
                    DeviceMockJson.ProcessValues.Add(value.ToString());
                }
                catch (Exception e)
                {
                }

            }

            if (json.ToLower().Contains("iolinkevent"))
            {
                try
                {
                    var data = jsonObj["data"];
                    if (data == null)
                        return;

                    var port2Data = data["payload"]["/iolinkmaster/port[2]/iolinkdevice/iolinkevent"];
                    if (port2Data == null)
                        return;

                    var code = port2Data["code"];
                    var value = port2Data["data"];
                    DeviceMockJson.IoLinkEvents.Add(value.ToString());
                }
                catch (Exception e)
                {
                }

            }

        }
        /// <summary>
        /// Uses default Json.NET settings, so the JsonSchema property names become the JSON keys.
        /// </summary>
        public static string GetParameterJson()
        {
            return JsonConvert.SerializeObject(DeviceMockJson);
        }


    }

    public class MockDataReader
    {
        public static JsonSchema DeviceMockData { get; set; }

        /// <summary>
        /// Loads a profile stored as an embedded resource of this assembly and caches it in
        /// DeviceMockData.
        /// </summary>
        public static JsonSchema ReadMockData()
        {
            try
            {
                var asm = typeof(DataRecorder).Assembly;
                Stream stream = asm.GetManifestResourceStream(
                    "DeviceMocks.json.MVQ101.json");

                string result = string.Empty;
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    result = streamReader.ReadToEnd();
                }

                // If the resource is missing, the null stream makes StreamReader throw. The catch
                // then leaves DeviceMockData unchanged: null on a first call, or whatever an
                // earlier successful call loaded.
                DeviceMockData = JsonConvert.DeserializeObject<JsonSchema>(result);
            }
            catch (Exception e)
            {
                // mock device not found
            }

            return DeviceMockData;
        }
    }

}
