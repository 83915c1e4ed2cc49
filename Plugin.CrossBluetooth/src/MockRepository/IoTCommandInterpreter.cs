/*
 * Simulates a device's replies to JSON command strings. ParseCommandData lowercases the request
 * text and takes the first branch whose keywords it contains. Each branch answers by raising a
 * DataReceived Bluetooth event whose payload is the reply JSON encoded as ISO-8859-1 bytes. Some
 * branches answer at once from fixed values or from MockApiClient.Instance.ConnectedMaster, others
 * hand a callback to MockApiClient and answer when it runs, and unmatched requests are forwarded
 * through SendAdapterRequest. Request replies echo the request's adr and cid, while the two
 * subscription handlers push code-80 events with fixed addresses and their own running counters.
 */
using IoLinkSimulator.Models;
using MockApiClientLib;
using MockApiClientLib.ClientMasterConfig;
using MockApiClientLib.ClientMasterConfig.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.CrossBluetooth.MockRepository
{
    /// <summary>
    /// There is one shared instance, reached through Instance. The counters and the process-value
    /// index below live on it, so every subscription's pushes share one numbering for as long as
    /// the process runs.
    /// </summary>
    public class IoTCommandInterpreter
    {
        /// <summary>
        /// Guards the lazy creation in Instance, so two threads reading it at the same moment still
        /// get one object.
        /// </summary>
        static object _lock = new object();
        static IoTCommandInterpreter _instance = null;

        /// <summary>
        /// Released in Dispose through a null-conditional call, so Dispose works whether or not a
        /// timer was assigned.
        /// </summary>
        System.Timers.Timer processDataTimer;
        /// <summary>
        /// Position in the mock process-value list. It advances once per process-value update and
        /// wraps to 0 at the list's end, so with three entries it runs 0, 1, 2, 0, 1.
        /// </summary>
        int processValueIndex = 0;

        /// <summary>
        /// Keep track of Iolink events number.
        /// </summary>
        int eventNo = 0;

        /// <summary>
        /// To incremently count IOLink events.
        /// </summary>
        int IOLEventNo = 0;

        /// <summary>
        /// IO-Link events and related command id mapping based on each port.
        /// </summary>
        public static readonly Dictionary<int, int> IoLinkEventCommandIds = new Dictionary<int, int>()
        {
            {1, 11 },
            {2, 12 },
            {3, 13 },
            {4, 14 },
            {5, 15 },
            {6, 16 },
            {7, 17 },
            {8, 18 }
        };

        /// <summary>
        /// Takes the lock on every read, not only the first, and creates the interpreter on first
        /// use. Later reads return the same object.
        /// </summary>
        public static IoTCommandInterpreter Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new IoTCommandInterpreter();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Does nothing; the interpreter needs no setup beyond construction.
        /// </summary>
        internal void Init()
        {
        }

        /// <summary>
        /// With no access modifier this constructor is private, so Instance is the only way to get
        /// an interpreter.
        /// </summary>
        IoTCommandInterpreter()
        {
        }

        /// <summary>
        /// Branches are tested in order and the first match wins; each branch ends in return, and
        /// unmatched text reaches the adapter fallback at the end. Matching runs on the whole
        /// lowercased text, values included, so a keyword anywhere in the request selects its
        /// branch. Most branches parse adr and cid from the request, so the text must be a JSON
        /// object carrying both keys.
        /// </summary>
        public void ParseCommandData(string json)
        {

            
                // Answered at once with code 200, with no call into MockApiClient. The request is
                // parsed twice, once for each echoed field.
                if (json.ToLower().Contains("portevent") == true)
                {
                    var result = new
                    {
                        code = 200,
                        adr = JsonConvert.DeserializeObject<JObject>(json).Value<string>("adr"),
                        cid = JsonConvert.DeserializeObject<JObject>(json).Value<int>("cid")
                    };

                    // ISO-8859-1 maps each character from 0 to 255 to exactly one byte, so the
                    // byte count equals the JSON string's length; characters above 255 cannot be
                    // represented in it. Every reply in this class uses the same encoding.
                    Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");

                    var resultJsonstring = JsonConvert.SerializeObject(result);

                    byte[] dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);

                    CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    return;
                }

                if (json.ToLower().Contains("iolreadacyclic"))
                {
                    var jsonObj = JsonConvert.DeserializeObject<JObject>(json);

                    // index and subindex are read as strings and then converted, so both a JSON
                    // number and a numeric string are accepted. A missing key yields null, which
                    // Convert.ToInt32 turns into 0.
                    var index = Convert.ToInt32(jsonObj["data"].Value<string>("index"));
                    var subindex = Convert.ToInt32(jsonObj["data"].Value<string>("subindex"));
                    // The port is the single character right after the first '[' in the raw text:
                    // ".../port[3]/..." gives 3. The port must therefore be the first bracketed
                    // value and one digit long, or Convert.ToInt32 gets the wrong character.
                    var portNo = Convert.ToInt32(json.Substring(json.IndexOf('[') + 1, 1));

                    Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.

                    // The reply is built inside the callback, so it goes out whenever
                    // MockApiClient invokes it, which may be after this method has returned.
                    // jsonObj is captured by the lambda for adr and cid.
                    MockApiClient.Instance.ReadAcyclicDataFromDevice(index, subindex, portNo, (result) =>
                    {
                        #region reading acyclic data from device

                        if (result.HasError)
                        {
                            ApiResponse<byte[]> errResponse = new ApiResponse<byte[]>();
                            CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, errResponse, null, string.Empty, true);
                        }

                        DataResponse dataResponse = new DataResponse();
                        dataResponse.data = new Data();
                        // 531 marks a failed read and 200 a good one. data.value is taken from
                        // result.Value in both cases.
                        dataResponse.code = result.HasError ? 531 : 200;
                        dataResponse.adr = jsonObj.Value<string>("adr");
                        dataResponse.cid = jsonObj.Value<int>("cid");
                        dataResponse.data.value = result.Value;

                        var resultJsonstring = JsonConvert.SerializeObject(dataResponse);

                        byte[] dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);

                        #endregion
                    });
                    return;
                }

                if (json.ToLower().Contains("iolwriteacyclic"))
                {
                    var jsonObj = JsonConvert.DeserializeObject<JObject>(json);

                    var index = Convert.ToInt32(jsonObj["data"].Value<string>("index"));
                    var subindex = Convert.ToInt32(jsonObj["data"].Value<string>("subindex"));
                    // The value to write is data.data, read as a string and passed on unchanged
                    // together with the one-digit port parsed as above.
                    var value = jsonObj["data"].Value<string>("data");
                    var portNo = Convert.ToInt32(json.Substring(json.IndexOf('[') + 1, 1));

                    // The callback receives a bool: false becomes code 531 and true becomes 200.
                    // The reply carries only code, adr and cid, with no data.
                    MockApiClient.Instance.WriteAcyclicDataToDevice(index, subindex, value, portNo, (result) =>
                    {
                        var statusCode = 200;
                        if (!result)
                        {
                            statusCode = 531;
                        }

                        var response = new
                        {
                            code = statusCode,
                            adr = jsonObj.Value<string>("adr"),
                            cid = jsonObj.Value<int>("cid")
                        };

                        Encoding encodingType = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.

                        var resultJsonstring = JsonConvert.SerializeObject(response);

                        byte[] dataArray = encodingType.GetBytes(resultJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    });

                    return;
                }

                // subscribe to iolinklbevent - process values
                if (json.ToLower().Contains("iolinklbevent") && json.ToLower().Contains("subscribe") && !json.ToLower().Contains("unsubscribe"))
                {
                    // The 'unsubscribe' exclusion in the test above is needed because
                    // "unsubscribe" contains "subscribe". The first callback answers the subscribe
                    // request itself, and ProcessValueUpdateHandler is passed along to receive the
                    // later updates.
                    MockApiClient.Instance.SubscribeToProcessValueUpdate((result) =>
                    {
                        #region get process values from device
                        var statusCode = 200;
                        if (!result.Result)
                        {
                            statusCode = 531;
                        }

                        // Parsed here inside the callback from the captured json string, so the
                        // request text is read only when the acknowledgement is built.
                        JObject jsonObj = JsonConvert.DeserializeObject<JObject>(json);

                        var response = new
                        {
                            code = statusCode,
                            adr = jsonObj.Value<string>("adr"),
                            cid = jsonObj.Value<int>("cid")
                        };

                        Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.

                        var resultJsonstring = JsonConvert.SerializeObject(response);

                        byte[] dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                        #endregion
                    }, ProcessValueUpdateHandler);

                    return;
                }

                // No exclusion is needed here, since the subscribe branch above already took every
                // text without "unsubscribe". The acknowledgement follows the same 200/531 rule.
                if (json.ToLower().Contains("iolinklbevent") && json.ToLower().Contains("unsubscribe"))
                {
                    MockApiClient.Instance.UnsubscribeToProcessValueUpdate((result) =>
                    {
                        var statusCode = 200;
                        if (!result.Result)
                        {
                            statusCode = 531;
                        }

                        JObject jsonObj = JsonConvert.DeserializeObject<JObject>(json);

                        var response = new
                        {
                            code = statusCode,
                            adr = jsonObj.Value<string>("adr"),
                            cid = jsonObj.Value<int>("cid")
                        };

                        Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.

                        var resultJsonstring = JsonConvert.SerializeObject(response);

                        byte[] dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);

                    });

                    return;
                }

                // "iolinklbevent" does not contain "iolinkevent", so these two branches never take
                // the process-value requests above. As with process values, the subscribe test
                // must exclude "unsubscribe".
                if (json.ToLower().Contains("iolinkevent") && json.ToLower().Contains("subscribe") && !json.ToLower().Contains("unsubscribe"))
                {
                    // Only the one port named in the request is subscribed. Its events then arrive
                    // through IoLinkEventUpdateHandler, and the callback below acknowledges the
                    // subscription itself.
                    var portNo = Convert.ToInt32(json.Substring(json.IndexOf('[') + 1, 1));

                    MockApiClient.Instance.SubscribeToDeviceIoLinkEvent(portNo, IoLinkEventUpdateHandler, (result) =>
                    {
                        var statusCode = 200;
                        if (!result.Result)
                        {
                            statusCode = 531;
                        }

                        JObject jsonObj = JsonConvert.DeserializeObject<JObject>(json);

                        var response = new
                        {
                            code = statusCode,
                            adr = jsonObj.Value<string>("adr"),
                            cid = jsonObj.Value<int>("cid")
                        };

                        Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.

                        var resultJsonstring = JsonConvert.SerializeObject(response);

                        byte[] dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);

                    });
                    return;
                }

                if (json.ToLower().Contains("iolinkevent") && json.ToLower().Contains("unsubscribe"))
                {
                    var portNo = Convert.ToInt32(json.Substring(json.IndexOf('[') + 1, 1));

                    // Unsubscribes only the single port parsed from the request. The reply is a
                    // plain acknowledgement with 531 on failure.
                    MockApiClient.Instance.UnsubscribeFromDeviceIoLinkEvents(portNo, (result) =>
                    {
                        var statusCode = 200;
                        if (!result.Result)
                        {
                            statusCode = 531;
                        }

                        JObject jsonObj = JsonConvert.DeserializeObject<JObject>(json);

                        var response = new
                        {
                            code = statusCode,
                            adr = jsonObj.Value<string>("adr"),
                            cid = jsonObj.Value<int>("cid")
                        };

                        Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.

                        var resultJsonstring = JsonConvert.SerializeObject(response);

                        byte[] dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    });

                    return;
                }

                // The master's network settings block; a refused one is a bad request.
                if (json.ToLower().Contains("/iotsetup/network/setblock"))
                {
                    // The null-conditional reads let a request without data or datatoset pass
                    // nulls rather than throw. dhcp falls back to 0 when absent, so a request
                    // naming dhcp 1 passes 1, and one without it passes 0.
                    var settings = JsonConvert.DeserializeObject<JObject>(json)["data"]?["datatoset"];
                    MockApiClient.Instance.SetNetworkSettings(settings?.Value<string>("ipaddress"), settings?.Value<string>("subnetmask"), settings?.Value<string>("ipdefaultgateway"), settings?.Value<int?>("dhcp") ?? 0,
                        (result) => Acknowledge(json, result ? 200 : 400));
                    return;
                }

                if (json.ToLower().Contains("/firmware/signal"))
                {
                    // A failed signal answers 500, unlike the 400 of a refused network block.
                    MockApiClient.Instance.SignalMaster((result) => Acknowledge(json, result ? 200 : 500));
                    return;
                }

                // All five keys must appear in the text for this branch. A getdatamulti naming
                // only some of them falls through to the per-port branches below or to the
                // adapter.
                if ((json.ToLower().Contains("getdatamulti")
                    && json.ToLower().Contains("/devicetag/applicationtag")
                    && json.ToLower().Contains("/deviceinfo/productcode")
                    && json.ToLower().Contains("/iotsetup/network/ipaddress")
                    && json.ToLower().Contains("/deviceinfo/swrevision")))
                {
                    MockApiClient.Instance.GetMasterDetails((masterdetails) =>
                    {
                        #region get master details
                        // Each path becomes a key holding its own code and data, the shape every
                        // getdatamulti reply here uses. All entries in this reply are coded 200
                        // whatever their values.
                        JObject obj = new JObject();
                        obj["/devicetag/applicationtag"] = new JObject(
                            new JProperty("code", 200),
                            new JProperty("data", masterdetails.AppSpecTag));

                        obj["/deviceinfo/productcode"] = new JObject(
                            new JProperty("code", 200),
                            new JProperty("data", masterdetails.ProductCode));

                        obj["/iotsetup/network/ipaddress"] = new JObject(
                            new JProperty("code", 200),
                            new JProperty("data", masterdetails.IpAddress));

                        obj["/deviceinfo/swrevision"] = new JObject(
                            new JProperty("code", 200),
                            new JProperty("data", masterdetails.FirmwareVersion));

                        // The remaining four network fields are added in the same shape from a
                        // tuple list. JProperty turns each value into a JSON token of its own
                        // type.
                        foreach (var (key, value) in new (string, object)[] { ("/iotsetup/network/subnetmask", masterdetails.SubnetMask), ("/iotsetup/network/ipdefaultgateway", masterdetails.DefaultGateway), ("/iotsetup/network/macaddress", masterdetails.MacAddress), ("/iotsetup/network/dhcp", masterdetails.Dhcp) })
                        {
                            obj[key] = new JObject(new JProperty("code", 200), new JProperty("data", value));
                        }

                        var result = new
                        {
                            code = 200,
                            adr = JsonConvert.DeserializeObject<JObject>(json).Value<string>("adr"),
                            cid = JsonConvert.DeserializeObject<JObject>(json).Value<int>("cid"),
                            data = obj
                        };

                        Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.

                        var resultJsonstring = JsonConvert.SerializeObject(result);

                        byte[] dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                        #endregion
                    });
                    return;
                }

                if ((json.ToLower().Contains("getdatamulti")
                   && json.ToLower().Contains("iolinkdevice/deviceid")))
                {
                    // ConnectedMaster is read directly rather than through a callback, so this
                    // branch answers before returning. With no master, the reply is code 500 with
                    // no data.
                    var data = MockApiClient.Instance.ConnectedMaster;
                    JObject jsonRequest = JsonConvert.DeserializeObject<JObject>(json);
                    var extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");

                    if (data is null)
                    {
                        string errJsonstring = JsonConvert.SerializeObject(new
                        {
                            code = 500,
                            adr = jsonRequest.Value<string>("adr"),
                            cid = jsonRequest.Value<int>("cid"),
                        });

                        var errDataArray = extendedAsciiEncoding.GetBytes(errJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, errDataArray, null, string.Empty, true);
                        return;
                    }
                    // One entry per element of DevicesDetails. The outer code stays 200, while
                    // each port's own code is 503 when its value is null or empty. For example,
                    // ports 1 and 2 with ids "A" and "" give port[1] code 200 with data A and
                    // port[2] code 503 with data "".
                    var deviceid = data.DevicesDetails.Select(x => new {
                        PortNo = x.PortNo,
                        DeviceId = x.DeviceId
                    });
                    JObject obj = new JObject();

                    foreach (var record in deviceid)
                    {
                        var recordCode = 200;
                        if (string.IsNullOrEmpty(record.DeviceId))
                        {
                            recordCode = 503;
                        }

                        // Assigning by key replaces any earlier entry, so if two devices share a
                        // PortNo the last one in the list wins.
                        obj[$"/iolinkmaster/port[{record.PortNo}]/iolinkdevice/deviceid"] = new JObject(
                                  new JProperty("code", recordCode),
                                  new JProperty("data", record.DeviceId));
                    }

                    var jsonstring = JsonConvert.SerializeObject(new
                    {
                        code = 200,
                        adr = jsonRequest.Value<string>("adr"),
                        cid = jsonRequest.Value<int>("cid"),
                        data = obj
                    });

                    var dataArray = extendedAsciiEncoding.GetBytes(jsonstring);

                    CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    return;
                }

                if ((json.ToLower().Contains("getdatamulti")
                   && json.ToLower().Contains("iolinkdevice/vendorid")))
                {
                    var data = MockApiClient.Instance.ConnectedMaster;
                    JObject jsonRequest = JsonConvert.DeserializeObject<JObject>(json);
                    var extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");

                    if (data is null)
                    {
                        string errJsonstring = JsonConvert.SerializeObject(new
                        {
                            code = 500,
                            adr = jsonRequest.Value<string>("adr"),
                            cid = jsonRequest.Value<int>("cid"),
                        });

                        var errDataArray = extendedAsciiEncoding.GetBytes(errJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, errDataArray, null, string.Empty, true);
                        return;
                    }

                    // Same shape and codes as the device-id reply, taking each port's VendorId.
                    var deviceInfo = data.DevicesDetails.Select(x => new {
                        PortNo = x.PortNo,
                        VendorId = x.VendorId
                    });
                    JObject obj = new JObject();

                    foreach (var search in deviceInfo)
                    {
                        var searchCode = 200;
                        if (string.IsNullOrEmpty(search.VendorId))
                        {
                            searchCode = 503;
                        }

                        obj[$"/iolinkmaster/port[{search.PortNo}]/iolinkdevice/vendorid"] = new JObject(
                                  new JProperty("code", searchCode),
                                  new JProperty("data", search.VendorId));
                    }

                    var jsonstring = JsonConvert.SerializeObject(new
                    {
                        code = 200,
                        adr = jsonRequest.Value<string>("adr"),
                        cid = jsonRequest.Value<int>("cid"),
                        data = obj
                    });

                    var dataArray = extendedAsciiEncoding.GetBytes(jsonstring);

                    CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    return;
                }

                if ((json.ToLower().Contains("getdatamulti")
                   && json.ToLower().Contains("iolinkdevice/applicationspecifictag")))
                {
                    var data = MockApiClient.Instance.ConnectedMaster;
                    JObject jsonRequest = JsonConvert.DeserializeObject<JObject>(json);
                    var extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");

                    if (data is null)
                    {
                        string errJsonstring = JsonConvert.SerializeObject(new
                        {
                            code = 500,
                            adr = jsonRequest.Value<string>("adr"),
                            cid = jsonRequest.Value<int>("cid"),
                        });

                        var errDataArray = extendedAsciiEncoding.GetBytes(errJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, errDataArray, null, string.Empty, true);
                        return;
                    }

                    // Same shape again, with ApplicationTag. A getdatamulti for this path lands
                    // here before the single-path branch further down can see it.
                    var deviceInfo = data.DevicesDetails.Select(x => new {
                        PortNo = x.PortNo,
                        ApplicationTag = x.ApplicationTag
                    });
                    JObject obj = new JObject();

                    foreach (var search in deviceInfo)
                    {
                        var searchCode = 200;
                        if (string.IsNullOrEmpty(search.ApplicationTag))
                        {
                            searchCode = 503;
                        }

                        obj[$"/iolinkmaster/port[{search.PortNo}]/iolinkdevice/applicationspecifictag"] = new JObject(
                                  new JProperty("code", searchCode),
                                  new JProperty("data", search.ApplicationTag));
                    }

                    var jsonstring = JsonConvert.SerializeObject(new
                    {
                        code = 200,
                        adr = jsonRequest.Value<string>("adr"),
                        cid = jsonRequest.Value<int>("cid"),
                        data = obj
                    });

                    var dataArray = extendedAsciiEncoding.GetBytes(jsonstring);

                    CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    return;
                }

                if ((json.ToLower().Contains("getdatamulti")
                   && json.ToLower().Contains("iolinkdevice/productname")))
                {
                    var data = MockApiClient.Instance.ConnectedMaster;
                    JObject jsonRequest = JsonConvert.DeserializeObject<JObject>(json);
                    var extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");

                    if (data is null)
                    {
                        string errJsonstring = JsonConvert.SerializeObject(new
                        {
                            code = 500,
                            adr = jsonRequest.Value<string>("adr"),
                            cid = jsonRequest.Value<int>("cid"),
                        });

                        var errDataArray = extendedAsciiEncoding.GetBytes(errJsonstring);

                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, errDataArray, null, string.Empty, true);
                        return;
                    }

                    // The productname path is answered from each device's ArticleNumber, with 503
                    // where that is null or empty.
                    var deviceInfo = data.DevicesDetails.Select(x => new {
                        PortNo = x.PortNo,
                        ArticleNumber = x.ArticleNumber
                    });
                    JObject obj = new JObject();

                    foreach (var record in deviceInfo)
                    {
                        var recordCode = 200;
                        if (string.IsNullOrEmpty(record.ArticleNumber))
                        {
                            recordCode = 503;
                        }

                        obj[$"/iolinkmaster/port[{record.PortNo}]/iolinkdevice/productname"] = new JObject(
                                  new JProperty("code", recordCode),
                                  new JProperty("data", record.ArticleNumber));
                    }

                    var jsonstring = JsonConvert.SerializeObject(new
                    {
                        code = 200,
                        adr = jsonRequest.Value<string>("adr"),
                        cid = jsonRequest.Value<int>("cid"),
                        data = obj
                    });

                    var dataArray = extendedAsciiEncoding.GetBytes(jsonstring);

                    CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    return;
                }

                // Both the getdatamulti exclusion and the branch order keep multi-path requests
                // out, so only a single-path read of one port lands here.
                if (!(json.ToLower().Contains("getdatamulti")) && json.ToLower().Contains("iolinkdevice/productname/getdata"))
                {
                    JObject jsonRequest = JsonConvert.DeserializeObject<JObject>(json);
                    var portNo = Convert.ToInt32(json.Substring(json.IndexOf('[') + 1, 1));
                    var statusCode = 200;

                    // A missing master or port leaves articleNumber null. The reply is then still
                    // code 200, but its data is an empty object instead of one holding value.
                    var articleNumber = MockApiClient.Instance.ConnectedMaster?.DevicesDetails.FirstOrDefault(x => x.PortNo == portNo)?.ArticleNumber;

                    JObject obj = new JObject();

                    if (!string.IsNullOrEmpty(articleNumber))
                    {
                        obj = new JObject(
                                            new JProperty("value", articleNumber)); ;
                    }

                    var replyJsonString = JsonConvert.SerializeObject(new
                    {
                        code = statusCode,
                        adr = jsonRequest.Value<string>("adr"),
                        cid = jsonRequest.Value<int>("cid"),
                        data = obj
                    });

                    Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.
                    var dataArray = extendedAsciiEncoding.GetBytes(replyJsonString);
                    // The event is raised on a separate task, so ParseCommandData returns before
                    // the listener sees the reply. The task itself is discarded, so an exception
                    // inside it does not reach this method.
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    });
                    return;
                }

                if (!(json.ToLower().Contains("getdatamulti")) && json.ToLower().Contains("iolinkdevice/deviceid/getdata"))
                {
                    JObject jsonRequest = JsonConvert.DeserializeObject<JObject>(json);
                    var portNo = Convert.ToInt32(json.Substring(json.IndexOf('[') + 1, 1));
                    var statusCode = 200;
                    // Resolved the same way as the article number: a missing master, port or id
                    // gives code 200 with an empty data object.
                    var deviceId = MockApiClient.Instance.ConnectedMaster?.DevicesDetails.FirstOrDefault(x => x.PortNo == portNo)?.DeviceId;
                    JObject obj = new JObject();
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        obj = new JObject(
                                            new JProperty("value", deviceId)); ;
                    }

                    var replyJsonString = JsonConvert.SerializeObject(new {
                        code = statusCode,
                        adr = jsonRequest.Value<string>("adr"),
                        cid = jsonRequest.Value<int>("cid"),
                        data = obj
                    });

                    Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.
                    var dataArray = extendedAsciiEncoding.GetBytes(replyJsonString);

                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    });
                    return;
                }

                // One branch serves two paths. The same text test is repeated below to choose
                // SerialNumber or ApplicationTag.
                if (!(json.ToLower().Contains("getdatamulti")) && (json.ToLower().Contains("iolinkdevice/serial/getdata") || json.ToLower().Contains("iolinkdevice/applicationspecifictag/getdata")))
                {
                    JObject jsonRequest = JsonConvert.DeserializeObject<JObject>(json);
                    var portNo = Convert.ToInt32(json.Substring(json.IndexOf('[') + 1, 1));
                    var statusCode = 200;
                    var device = MockApiClient.Instance.ConnectedMaster?.DevicesDetails.FirstOrDefault(x => x.PortNo == portNo);
                    // When the device is not found, both choices give null, and the reply carries
                    // an empty data object.
                    var attributeValue = json.ToLower().Contains("iolinkdevice/serial/getdata") ? device?.SerialNumber : device?.ApplicationTag;
                    JObject obj = new JObject();
                    if (!string.IsNullOrEmpty(attributeValue))
                    {
                        obj = new JObject(
                                            new JProperty("value", attributeValue)); ;
                    }

                    var replyJsonString = JsonConvert.SerializeObject(new 
                    {
                        code = statusCode,
                        adr = jsonRequest.Value<string>("adr"),
                        cid = jsonRequest.Value<int>("cid"),
                        data = obj
                    });

                    Encoding extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1"); // to handle "Ã" char over extended ascii.
                    var dataArray = extendedAsciiEncoding.GetBytes(replyJsonString);
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
                    });
                    return;
                }

                // What has no branch here (the adapter's own requests among it) goes to the master's simulated adapter,
                // whose IoT-Core reply comes back as the adapter's; a service not reached answers 500.
                MockApiClient.Instance.SendAdapterRequest(json, reply =>
                {
                    // A null reply is the only failure this checks. Any other string, even an
                    // empty one, is passed on as the reply bytes without change.
                    if (reply == null)
                        Acknowledge(json, 500);
                    else
                        CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, Encoding.GetEncoding("iso-8859-1").GetBytes(reply), null, string.Empty, true);
                });
        }

        /// <summary>
        /// Answers the request with the code alone, under its address and command id.
        /// </summary>
        void Acknowledge(string json, int code)
        {
            // The original request text is re-parsed, so callbacks can call this with only the
            // captured json string. The reply has no data field.
            var request = JsonConvert.DeserializeObject<JObject>(json);
            var reply = JsonConvert.SerializeObject(new { code, adr = request.Value<string>("adr"), cid = request.Value<int>("cid") });
            CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, Encoding.GetEncoding("iso-8859-1").GetBytes(reply), null, string.Empty, true);
        }

        /// <summary>
        /// Called by MockApiClient for each process-value update after a subscribe. It builds one
        /// push holding a fixed iolinklbevent entry with data 0, plus pdin and pdout for every port
        /// in the list, so n ports give 2n + 1 keys.
        /// </summary>
        void ProcessValueUpdateHandler(List<MasterProcessValueResponse> processValueResponse)
        {
            #region device mock data
            // Steps through the mock process values as a ring, one entry per update, before the
            // push is built.
            var propObj = DeviceMocks.MockDataReader.DeviceMockData.ProcessValues[processValueIndex];
            processValueIndex++;
            // Resetting on equality with Count means the index read above never reaches Count. For
            // example, with four entries it goes 3 and then back to 0.
            if (processValueIndex == DeviceMocks.MockDataReader.DeviceMockData.ProcessValues.Count)
            {
                processValueIndex = 0;
            }
            #endregion

            try
            {
                JObject jobj = new JObject();
                jobj["/iolinkmaster/iolinklbevent"] = new JObject(
                              new JProperty("code", 200),
                              new JProperty("data", 0));

                foreach (var process in processValueResponse)
                {
                    jobj[$"/iolinkmaster/port[{process.PortNo}]/iolinkdevice/pdin"] = new JObject(
                              new JProperty("code", 200),
                              new JProperty("data", process.ProcessValues.PDIN));

                    // An empty or null PDOUT is reported as code 530 with error "01" and no data,
                    // rather than as an empty value. Both pdout forms carry the hexascii encoding
                    // tag.
                    if (string.IsNullOrEmpty(process.ProcessValues.PDOUT))
                    {
                        jobj[$"/iolinkmaster/port[{process.PortNo}]/iolinkdevice/pdout"] = new JObject(
                                new JProperty("code", 530),
                                new JProperty("error", "01"),
                                new JProperty("encoding", "hexascii"));
                    }
                    else
                    {
                        jobj[$"/iolinkmaster/port[{process.PortNo}]/iolinkdevice/pdout"] = new JObject(
                                 new JProperty("code", 200),
                                 new JProperty("data", process.ProcessValues.PDOUT),
                                 new JProperty("encoding", "hexascii"));
                    }
                }

                // Unlike request replies, this push echoes no request: code, adr and cid are
                // fixed. The dev string is fixed as well.
                var result = new
                {
                    code = 80,
                    adr = "/pdval1", // always this address
                    cid = 1, // always this, either ioll or rfid event
                    data = new
                    {
                        cnt = eventNo,
                        dev = "00-02-01-06-DE-EE/iolinkmaster/iolinklbevent/datachanged",
                        payload = jobj
                    }
                };

                var extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");
                
                var resultJsonstring = JsonConvert.SerializeObject(result);

                var dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);
                
                // The counter is read into cnt above and incremented here, so the first push
                // carries cnt 0. A failure earlier in the try skips both the increment and the
                // event, and the empty catch swallows it, so the next push reuses the number.
                eventNo++;
                CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Called for each IO-Link event on a subscribed port, with IOLEventNo as a counter
        /// separate from eventNo. The cid comes from IoLinkEventCommandIds, so port 3 gives cid 13.
        /// A port outside 1 to 8 throws KeyNotFoundException, which the empty catch swallows, so no
        /// event is raised and IOLEventNo keeps its value.
        /// </summary>
        void IoLinkEventUpdateHandler(IoLinkEvent obj)
        {
            // This event is triggered occurs when the IO-Link event occurred or disappear on port
            try
            {
                JObject jobj = new JObject();
                // The payload holds just the one port's iolinkevent entry, with the event code as
                // its data.
                jobj[$"/iolinkmaster/port[{obj.PortNo}]/iolinkdevice/iolinkevent"] = new JObject(
                              new JProperty("code", 200),
                              new JProperty("data", obj.EventCode));

                var result = new
                {
                    code = 80,
                    adr = "/soeevnt4",
                    cid = IoLinkEventCommandIds[obj.PortNo],
                    data = new
                    {
                        cnt = IOLEventNo,
                        dev = $"00-02-01-06-DE-EE/iolinkmaster/port[{obj.PortNo}]/iolinkdevice/iolinkevent/datachanged",
                        payload = jobj
                    }
                };

                var extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");

                var resultJsonstring = JsonConvert.SerializeObject(result);

                var dataArray = extendedAsciiEncoding.GetBytes(resultJsonstring);
                // Incremented before the raise, so an exception thrown from the event raise still
                // counts the number as used.
                IOLEventNo++;
                CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, dataArray, null, string.Empty, true);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Only the timer is released here. The singleton stays in place, and Instance keeps
        /// returning the same object.
        /// </summary>
        internal void Dispose()
        {
            processDataTimer?.Dispose();
        }
    }
}
