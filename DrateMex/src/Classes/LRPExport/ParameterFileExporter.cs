/*
 * Turns a sensor's editable parameters into an XML parameter file and returns it as indented UTF-8
 * bytes. The first constructor supplies device info and edit entries for createParameterFile,
 * which goes through createXml. The second supplies a device-search result for
 * createParameterFileExtended, which goes through createXmlExtended. When that device has no
 * sub-devices, createXmlExtended copies its data into the same fields and reuses createXml.
 * Otherwise it builds a multi-sensor tree whose nested devices are filled by the recursive
 * createNodesForSubDevices. Every exported Param element gets id, subindex, an internal value
 * fetched from the IODD parameter service, name, value, unit and, for comboboxes, the matching
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DrateMex.Classes.LRPExport
{
    public class ParameterFileExporter
    {
        /// <summary>
        /// DataId of the one parameter whose value createXml uses to build _documentName; the
        /// comparison is an exact, case-sensitive string match.
        /// </summary>
        private const string TagForName = "V_ApplicationSpecificTag";
        /// <summary>
        /// Entries walked by createXml; set by the first constructor, or copied from
        /// _basicDevice.DeviceParameters in the single-device branch of createXmlExtended.
        /// </summary>
        private List<DeviceParameterEditEntryDto> _parameterEditEntries;
        /// <summary>
        /// Supplies the VendorId, DeviceId and ProductId written by createXml and passed to the
        /// IODD service lookup; must be non-null before createXml runs.
        /// </summary>
        private IoddDeviceInfoDto _deviceInfo;
        /// <summary>
        /// Written as the xmlns attribute on the root element of both the single-sensor and the
        /// multi-sensor layout.
        /// </summary>
        private const string XML_NAMESPACE = "http://www.sensors.example/datalink/LinerecorderSensor4";
        /// <summary>
        /// Set only by the second constructor; createXmlExtended throws ArgumentException when it
        /// is null, so the extended export needs that constructor.
        /// </summary>
        private DeviceSearchExtendedDto _basicDevice;
        /// <summary>
        /// Assigned only inside createXml, and only when an exported entry has the DataId in
        /// TagForName; otherwise it keeps its earlier value, which is null for a new instance. Read
        /// it after createParameterFile, or after createParameterFileExtended on a device without
        /// sub-devices.
        /// </summary>
        public string _documentName;

        /// <summary>
        /// Sets up the createParameterFile path; _basicDevice stays null, so
        /// createParameterFileExtended on this instance throws ArgumentException.
        /// </summary>
        public ParameterFileExporter(IoddDeviceInfoDto deviceInfo, List<DeviceParameterEditEntryDto> editEntries)
        {
            _parameterEditEntries = editEntries;
            _deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Sets up the createParameterFileExtended path; the fields used by createXml stay null
        /// until createXmlExtended copies them in for a device without sub-devices.
        /// </summary>
        public ParameterFileExporter(DeviceSearchExtendedDto oDevice)
        {
            _basicDevice = oDevice;
        }

        /// <summary>
        /// Joins the app version and build number with a dot, in an order that depends on the
        /// platform. With version "1.4" and build "27", Android gives "1.4.27" and every other
        /// platform gives "27.1.4".
        /// </summary>
        private string getVersion()
        {
            String version = "";
            if (Device.RuntimePlatform == Device.Android)
            {
                version = VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild;
            }
            else
            {
                version = VersionTracking.CurrentBuild + "." + VersionTracking.CurrentVersion;
            }           
            return version;
        }

        /// <summary>
        /// Builds Linerecorder_Sensor, which holds Version, then Sensor (VendorId, DeviceId,
        /// ProductId), then Parameters with one Param per exportable entry. The nodes are created
        /// and filled first and attached to the tree afterwards.
        /// </summary>
        private XmlDocument createXml()
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlNode docNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(docNode);

            XmlNode rootNode = xmlDoc.CreateElement("Linerecorder_Sensor");

            XmlNode versionNode = xmlDoc.CreateElement("Version");
            XmlNode sensorNode = xmlDoc.CreateElement("Sensor");

            XmlNode vendorIdNode = xmlDoc.CreateElement("VendorId");
            XmlNode deviceIdNode = xmlDoc.CreateElement("DeviceId");
            XmlNode productIdNode = xmlDoc.CreateElement("ProductId");


            XmlNode parametersNode = xmlDoc.CreateElement("Parameters");
            //Version
            versionNode.InnerText = getVersion();
            //Sensor


            vendorIdNode.InnerText = _deviceInfo.VendorId;
            deviceIdNode.InnerText = _deviceInfo.DeviceId;
            productIdNode.InnerText = _deviceInfo.ProductId;

            // The default namespace is added as an ordinary attribute on the root element, so it
            // shows up in the saved text.
            XmlAttribute xmlns = xmlDoc.CreateAttribute("xmlns");
            xmlns.InnerText = XML_NAMESPACE;
            rootNode.Attributes.Append(xmlns);

            // The declaration was appended first, which keeps it ahead of the root element; an
            // XmlDocument allows the declaration only as its first node.
            xmlDoc.AppendChild(rootNode);
            rootNode.AppendChild(versionNode);
            rootNode.AppendChild(sensorNode);
            sensorNode.AppendChild(vendorIdNode);
            sensorNode.AppendChild(deviceIdNode);
            sensorNode.AppendChild(productIdNode);
            rootNode.AppendChild(parametersNode);

            //Parameter
            foreach (var editEntry in _parameterEditEntries)
            {

                // The name parameter names the exported document
                if (IsParameterExportable(editEntry))
                {
                    // Example with ProductId "ABC": the value "Line1" gives "ABC_Line1", while a
                    // value containing "*" such as "L*1" gives "ABC". A null or empty value also
                    // gives "ABC". If several entries carry this DataId, the last one wins.
                    if (editEntry.DeviceParameter.DataId.Equals(TagForName))
                    {
                        if (!String.IsNullOrEmpty(editEntry.Value))
                        {
                            _documentName = _deviceInfo.ProductId +
                                            (editEntry.Value.Contains("*") ? string.Empty : "_" + editEntry.Value);
                        }
                        else
                            _documentName = _deviceInfo.ProductId;
                    }

                    // The entry is still exported as a normal Param even when it also set the
                    // document name.
                    XmlNode paramNode = xmlDoc.CreateElement("Param");

                    XmlAttribute idAttr = xmlDoc.CreateAttribute("id");
                    idAttr.InnerText = editEntry.DeviceParameter.DataId;
                    paramNode.Attributes.Append(idAttr);

                    XmlAttribute subIndex = xmlDoc.CreateAttribute("subindex");
                    // When the parameter has no subindex, the attribute is still written, with an
                    // empty value.
                    subIndex.InnerText = editEntry.DeviceParameter.ParamSubIndex.HasValue
                        ? editEntry.DeviceParameter.ParamSubIndex.Value.ToString()
                        : "";
                    paramNode.Attributes.Append(subIndex);
                    // The internal value comes from the IODD parameter service, looked up from the
                    // edit entry together with this device's vendor, device and product IDs.
                    var param = IoddServiceFactory.GetInstance()
                        .GetIoddServiceParameters()
                        .GetParameterByParameterEditEntry(editEntry,
                            _deviceInfo.VendorId,
                            _deviceInfo.DeviceId,
                            _deviceInfo.ProductId);
                    var internalValue = param.Value;
                    // Only Float32T values are normalised, by turning a comma decimal separator
                    // into a dot: "3,5" becomes "3.5". Other data types are copied unchanged.
                    if (internalValue != null && "Float32T".Equals(param.DataType))
                    {
                        internalValue = internalValue.Replace(",", ".");
                    }

                    XmlAttribute internalValueAttr = xmlDoc.CreateAttribute("internalValue");
                    internalValueAttr.InnerText = internalValue;
                    paramNode.Attributes.Append(internalValueAttr);

                    XmlAttribute nameAttr = xmlDoc.CreateAttribute("name");
                    nameAttr.InnerText = editEntry.Name;
                    paramNode.Attributes.Append(nameAttr);

                    XmlAttribute valueAttr = xmlDoc.CreateAttribute("value");
                    valueAttr.InnerText = editEntry.Value;
                    paramNode.Attributes.Append(valueAttr);

                    XmlAttribute unitAttr = xmlDoc.CreateAttribute("unit");
                    unitAttr.InnerText = editEntry.Unit;
                    paramNode.Attributes.Append(unitAttr);

                    // Looks for the first combobox entry whose key equals the entry's value and
                    // writes that entry's display text. If no key matches, the Param simply has no
                    // text attribute.
                    if (editEntry.isCombobox())
                    {
                        foreach (ComboboxStringEntryDto comboboxStringEntry in editEntry.Combo
                            .ComboboxStringEntryList)
                        {
                            if (comboboxStringEntry.Key.Equals(editEntry.Value))
                            {
                                XmlAttribute textAttribute = xmlDoc.CreateAttribute("text");
                                textAttribute.InnerText = comboboxStringEntry.Value;
                                paramNode.Attributes.Append(textAttribute);
                                break;
                            }
                        }
                    }

                    // Param elements appear in the same order as the edit-entry list.
                    parametersNode.AppendChild(paramNode);
                }
            }

            return xmlDoc;
        }

        /// <summary>
        /// A device with no sub-devices is routed to createXml, so the output is the plain
        /// single-sensor format. Otherwise the output is Linerecorder_MultiSensor, holding Version
        /// and Devices. The top-level Device inside Devices holds Sensor, Parameters and a nested
        /// Devices element, which contains the sub-devices built recursively.
        /// </summary>
        private XmlDocument createXmlExtended()
        {
            if (_basicDevice == null)
                throw new ArgumentException("No basicDevice supplied.");

            // This branch overwrites _deviceInfo and _parameterEditEntries, so later createXml or
            // createParameterFile calls on the same instance export this device. It also updates
            // _documentName through createXml.
            if (!_basicDevice.HasSubDevices())
            {
                _deviceInfo = _basicDevice.Device;
                _parameterEditEntries = _basicDevice.DeviceParameters;
                return createXml();
            }

            XmlDocument xmlDoc = new XmlDocument();

            XmlNode docNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(docNode);

            // Only reached when the device reports sub-devices.
            XmlNode rootNode = xmlDoc.CreateElement("Linerecorder_MultiSensor");

            XmlNode versionNode = xmlDoc.CreateElement("Version");
            XmlNode devicesNode = xmlDoc.CreateElement("Devices");

            XmlNode deviceNode = xmlDoc.CreateElement("Device");
            XmlNode sensorNode = xmlDoc.CreateElement("Sensor");

            XmlNode vendorIdNode = xmlDoc.CreateElement("VendorId");
            XmlNode deviceIdNode = xmlDoc.CreateElement("DeviceId");
            XmlNode productIdNode = xmlDoc.CreateElement("ProductId");

            XmlNode parametersNode = xmlDoc.CreateElement("Parameters");
            //Version
            versionNode.InnerText = getVersion();
            //Sensor

            vendorIdNode.InnerText = _basicDevice.Device.VendorId;
            deviceIdNode.InnerText = _basicDevice.Device.DeviceId;
            productIdNode.InnerText = _basicDevice.Device.ProductId;

            XmlAttribute xmlns = xmlDoc.CreateAttribute("xmlns");
            xmlns.InnerText = XML_NAMESPACE;
            rootNode.Attributes.Append(xmlns);

            xmlDoc.AppendChild(rootNode);
            rootNode.AppendChild(versionNode);
            rootNode.AppendChild(devicesNode);
            devicesNode.AppendChild(deviceNode);
            deviceNode.AppendChild(sensorNode);
            sensorNode.AppendChild(vendorIdNode);
            sensorNode.AppendChild(deviceIdNode);
            sensorNode.AppendChild(productIdNode);
            deviceNode.AppendChild(parametersNode);

            //Parameter
            foreach (var editEntry in _basicDevice.DeviceParameters)
            {
                if (IsParameterExportable(editEntry))
                {
                    XmlNode paramNode = xmlDoc.CreateElement("Param");

                    XmlAttribute idAttr = xmlDoc.CreateAttribute("id");
                    idAttr.InnerText = editEntry.DeviceParameter.DataId;
                    paramNode.Attributes.Append(idAttr);

                    XmlAttribute subIndex = xmlDoc.CreateAttribute("subindex");
                    subIndex.InnerText = editEntry.DeviceParameter.ParamSubIndex.HasValue
                        ? editEntry.DeviceParameter.ParamSubIndex.Value.ToString()
                        : "";
                    paramNode.Attributes.Append(subIndex);
                    // The lookup uses the top-level device's IDs; sub-devices pass their own IDs
                    // in createNodesForSubDevices.
                    var param = IoddServiceFactory.GetInstance()
                        .GetIoddServiceParameters()
                        .GetParameterByParameterEditEntry(editEntry,
                            _basicDevice.Device.VendorId,
                            _basicDevice.Device.DeviceId,
                            _basicDevice.Device.ProductId);
                    var internalValue = param.Value;
                    if (internalValue != null && "Float32T".Equals(param.DataType))
                    {
                        internalValue = internalValue.Replace(",", ".");
                    }

                    XmlAttribute internalValueAttr = xmlDoc.CreateAttribute("internalValue");
                    internalValueAttr.InnerText = internalValue;
                    paramNode.Attributes.Append(internalValueAttr);

                    XmlAttribute nameAttr = xmlDoc.CreateAttribute("name");
                    nameAttr.InnerText = editEntry.Name;
                    paramNode.Attributes.Append(nameAttr);

                    XmlAttribute valueAttr = xmlDoc.CreateAttribute("value");
                    valueAttr.InnerText = editEntry.Value;
                    paramNode.Attributes.Append(valueAttr);

                    XmlAttribute unitAttr = xmlDoc.CreateAttribute("unit");
                    unitAttr.InnerText = editEntry.Unit;
                    paramNode.Attributes.Append(unitAttr);

                    if (editEntry.isCombobox())
                    {
                        foreach (ComboboxStringEntryDto comboboxStringEntry in editEntry.Combo
                            .ComboboxStringEntryList)
                        {
                            if (comboboxStringEntry.Key.Equals(editEntry.Value))
                            {
                                XmlAttribute textAttribute = xmlDoc.CreateAttribute("text");
                                textAttribute.InnerText = comboboxStringEntry.Value;
                                paramNode.Attributes.Append(textAttribute);
                                break;
                            }
                        }
                    }

                    parametersNode.AppendChild(paramNode);
                }
            }

            // The top-level device always gets this nested Devices element, because this path runs
            // only after HasSubDevices returned true.
            XmlNode childDevices = xmlDoc.CreateElement("Devices");
            deviceNode.AppendChild(childDevices);

            foreach (DeviceSearchExtendedDto subDevice in _basicDevice.SubDevices)
            {
                childDevices.AppendChild(createNodesForSubDevices(subDevice, xmlDoc));
            }

            return xmlDoc;
        }

        /// <summary>
        /// Builds one Device element holding Sensor, Port, Parameters and, only if this device has
        /// its own sub-devices, a nested Devices element. It calls itself for each child, so the
        /// recursion depth equals how deeply the devices nest. Every node is created from the
        /// shared document oDoc so that it can be appended into that document's tree.
        /// </summary>
        private XmlNode createNodesForSubDevices(DeviceSearchExtendedDto oSubDevice, XmlDocument oDoc)
        {
            XmlDocument xmlDoc = oDoc;
            XmlNode deviceNode = xmlDoc.CreateElement("Device");
            XmlNode sensorNode = xmlDoc.CreateElement("Sensor");

            XmlNode vendorIdNode = xmlDoc.CreateElement("VendorId");
            vendorIdNode.InnerText = oSubDevice.Device.VendorId;

            XmlNode deviceIdNode = xmlDoc.CreateElement("DeviceId");
            deviceIdNode.InnerText = oSubDevice.Device.DeviceId;

            XmlNode productIdNode = xmlDoc.CreateElement("ProductId");
            productIdNode.InnerText = oSubDevice.Device.ProductId;

            // Port holds the sub-device's SubPort text and is placed between Sensor and
            // Parameters. The top-level device in createXmlExtended has no Port element.
            XmlNode portIdNode = xmlDoc.CreateElement("Port");
            portIdNode.InnerText = oSubDevice.SubPort;

            XmlNode parametersNode = xmlDoc.CreateElement("Parameters");

            deviceNode.AppendChild(sensorNode);
            sensorNode.AppendChild(vendorIdNode);
            sensorNode.AppendChild(deviceIdNode);
            sensorNode.AppendChild(productIdNode);
            deviceNode.AppendChild(portIdNode);
            deviceNode.AppendChild(parametersNode);

            foreach (var editEntry in oSubDevice.DeviceParameters)
            {
                if (IsParameterExportable(editEntry))
                {
                    //Param
                    XmlNode paramNode = xmlDoc.CreateElement("Param");

                    XmlAttribute idAttr = xmlDoc.CreateAttribute("id");
                    idAttr.InnerText = editEntry.DeviceParameter.DataId;
                    paramNode.Attributes.Append(idAttr);

                    XmlAttribute subIndex = xmlDoc.CreateAttribute("subindex");
                    subIndex.InnerText = editEntry.DeviceParameter.ParamSubIndex.HasValue
                        ? editEntry.DeviceParameter.ParamSubIndex.Value.ToString()
                        : "";
                    paramNode.Attributes.Append(subIndex);
                    // The service lookup is keyed on this sub-device's own vendor, device and
                    // product IDs.
                    var param = IoddServiceFactory.GetInstance()
                        .GetIoddServiceParameters()
                        .GetParameterByParameterEditEntry(editEntry,
                            oSubDevice.Device.VendorId,
                            oSubDevice.Device.DeviceId,
                            oSubDevice.Device.ProductId);
                    var internalValue = param.Value;
                    if (internalValue != null && "Float32T".Equals(param.DataType))
                    {
                        internalValue = internalValue.Replace(",", ".");
                    }

                    XmlAttribute internalValueAttr = xmlDoc.CreateAttribute("internalValue");
                    internalValueAttr.InnerText = internalValue;
                    paramNode.Attributes.Append(internalValueAttr);

                    XmlAttribute nameAttr = xmlDoc.CreateAttribute("name");
                    nameAttr.InnerText = editEntry.Name;
                    paramNode.Attributes.Append(nameAttr);

                    XmlAttribute valueAttr = xmlDoc.CreateAttribute("value");
                    valueAttr.InnerText = editEntry.Value;
                    paramNode.Attributes.Append(valueAttr);

                    XmlAttribute unitAttr = xmlDoc.CreateAttribute("unit");
                    unitAttr.InnerText = editEntry.Unit;
                    paramNode.Attributes.Append(unitAttr);

                    if (editEntry.isCombobox())
                    {
                        foreach (ComboboxStringEntryDto comboboxStringEntry in editEntry.Combo
                            .ComboboxStringEntryList)
                        {
                            if (comboboxStringEntry.Key.Equals(editEntry.Value))
                            {
                                XmlAttribute textAttribute = xmlDoc.CreateAttribute("text");
                                textAttribute.InnerText = comboboxStringEntry.Value;
                                paramNode.Attributes.Append(textAttribute);
                                break;
                            }
                        }
                    }

                    parametersNode.AppendChild(paramNode);
                }
            }

            // Leaf devices get no empty Devices element, unlike the top-level device.
            if (oSubDevice.HasSubDevices())
            {
                XmlNode childDevices = xmlDoc.CreateElement("Devices");
                deviceNode.AppendChild(childDevices);

                foreach (DeviceSearchExtendedDto subDevice in oSubDevice.SubDevices)
                {
                    childDevices.AppendChild(createNodesForSubDevices(subDevice, xmlDoc));
                }
            }

            return deviceNode;
        }

        /// <summary>
        /// Writes the document through an XmlTextWriter with indented formatting into an in-memory
        /// string, which the callers then encode.
        /// </summary>
        static string ToIndentedString(XmlDocument doc)
        {
            StringWriter sw = new StringWriter(new StringBuilder());
            XmlTextWriter xw = new XmlTextWriter(sw);
            xw.Formatting = System.Xml.Formatting.Indented;
            doc.Save(xw);
            return sw.ToString();
        }

        /// <summary>
        /// Needs the fields set by the first constructor, or filled by an earlier single-device
        /// createXmlExtended. Encoding.UTF8.GetBytes adds no byte-order mark, so the bytes start
        /// directly with the XML text.
        /// </summary>
        public byte[] createParameterFile()
        {
            XmlDocument doc = createXml();
            string parameterFile = ToIndentedString(doc);
            return Encoding.UTF8.GetBytes(parameterFile);
        }

        /// <summary>
        /// Needs the second constructor. For a device without sub-devices this produces the same
        /// single-sensor layout as createParameterFile.
        /// </summary>
        public byte[] createParameterFileExtended()
        {
            XmlDocument doc = createXmlExtended();
            string parameterFile = ToIndentedString(doc);
            return Encoding.UTF8.GetBytes(parameterFile);
        }

        /// <summary>
        /// Button entries are left out of every export path; every other entry is written as a
        /// Param.
        /// </summary>
        private bool IsParameterExportable(DeviceParameterEditEntryDto ee)
        {
            return !ee.isButton();
        }
    }
}
