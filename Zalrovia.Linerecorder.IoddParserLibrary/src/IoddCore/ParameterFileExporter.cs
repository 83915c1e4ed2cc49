/*
 * Serialises the parameter settings of an IO-Link style device into an indented UTF-8 XML
 * parameter file returned as bytes. Two input shapes are supported: a device record plus its edit
 * entries, which gives a single-sensor document, or an extended device tree, which gives a
 * multi-sensor document whose sub-devices nest recursively. Each exportable parameter is validated
 * before it is written, so any validation exception aborts the whole export and no bytes are
 * returned. For every parameter, a parser instance for that device converts the edit entry into
 * its internal value, which is written next to the displayed value, unit and combobox text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Microsoft.Extensions.DependencyInjection;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore
{
    /// <summary>
    /// Holds one export job, and the constructor used decides the public method that can run:
    /// CreateParameterFile needs DeviceInfo and ParameterEditEntries, while
    /// CreateParameterFileExtended needs basicDevice.
    /// </summary>
    class ParameterFileExporter
    {
        private const string FILESUFFIX = "lrp";
        /// <summary>
        /// Edit entries for the single-sensor export, set by the first constructor or copied from
        /// basicDevice when that device has no sub-devices.
        /// </summary>
        private List<DeviceParameterEditEntryDto> ParameterEditEntries;
        private IoddDeviceInfoDto DeviceInfo;
        /// <summary>
        /// Root of the device tree for the extended export; it stays null when the first
        /// constructor is used.
        /// </summary>
        private DeviceSearchExtendedDto basicDevice;

        public ParameterFileExporter(IoddDeviceInfoDto deviceInfo, List<DeviceParameterEditEntryDto> editEntries)
        {
            ParameterEditEntries = editEntries;
            DeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Sets only basicDevice, so DeviceInfo and ParameterEditEntries stay unset until
        /// CreateXmlExtended copies them for a device with no sub-devices.
        /// </summary>
        public ParameterFileExporter(DeviceSearchExtendedDto oDevice)
        {
            this.basicDevice = oDevice;
        }

        /// <summary>
        /// Reads the version of the assembly holding this code, which both document builders write
        /// into their Version element.
        /// </summary>
        private Version GetVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Builds a Linerecorder_Sensor document with this layout: Version, then Sensor (VendorId,
        /// DeviceId, ProductId), then Parameters with one Param element per exportable edit entry,
        /// in list order.
        /// </summary>
        private XmlDocument CreateXml()
        {
            // The parser is resolved from the device's product, device and vendor ids and the
            // default culture, and it turns each edit entry into a DeviceParameterDto below.
            IoddParser ioddParser = IoddParser.GetInstance(DeviceInfo.ProductId, DeviceInfo.DeviceId, DeviceInfo.VendorId, ServiceIoddParameters.getDefaultCulture());

            XmlDocument xmlZennetraDoc = new XmlDocument();

            XmlNode docNode = xmlZennetraDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            xmlZennetraDoc.AppendChild(docNode);

            XmlNode packageNode = xmlZennetraDoc.CreateElement("Linerecorder_Sensor");
            XmlNode versionNode = xmlZennetraDoc.CreateElement("Version");
            XmlNode deviceNode = xmlZennetraDoc.CreateElement("Sensor");
            XmlNode vendorNode = xmlZennetraDoc.CreateElement("VendorId");
            XmlNode productNode = xmlZennetraDoc.CreateElement("DeviceId");
            // The variable names differ from the element names, but each element receives the id
            // that matches its tag: DeviceId gets DeviceInfo.DeviceId and ProductId gets
            // DeviceInfo.ProductId.
            XmlNode deviceIdNode = xmlZennetraDoc.CreateElement("ProductId");
            XmlNode paramsNode = xmlZennetraDoc.CreateElement("Parameters");

            versionNode.InnerText = GetVersion().ToString();
            vendorNode.InnerText = DeviceInfo.VendorId;
            productNode.InnerText = DeviceInfo.DeviceId;
            deviceIdNode.InnerText = DeviceInfo.ProductId;

            // The namespace is added as a plain xmlns attribute on the root, after the child
            // elements have been created, so those children carry no namespace themselves.
            XmlAttribute xmlns = xmlZennetraDoc.CreateAttribute("xmlns");
            xmlns.InnerText = "http://www.zennetra.com/datalink/LinerecorderSensor4";
            packageNode.Attributes.Append(xmlns);

            xmlZennetraDoc.AppendChild(packageNode);
            packageNode.AppendChild(versionNode);
            packageNode.AppendChild(deviceNode);

            deviceNode.AppendChild(vendorNode);
            deviceNode.AppendChild(productNode);
            deviceNode.AppendChild(deviceIdNode);

            packageNode.AppendChild(paramsNode);

            // Error parameters and buttons are skipped completely, so they produce no Param
            // element.
            foreach (var item in ParameterEditEntries)
            {
                if (IsParameterExportable(item))
                {
                    // Validation runs before the Param node is built, so the first invalid entry
                    // throws out of the loop and no document is returned.
                    CheckParameterValidity(item, DeviceInfo.VendorId, DeviceInfo.DeviceId, DeviceInfo.ProductId);

                    XmlNode paramNode = xmlZennetraDoc.CreateElement("Param");

                    XmlAttribute paramIdAttribute = xmlZennetraDoc.CreateAttribute("id");
                    paramIdAttribute.InnerText = item.DeviceParameter.DataId;
                    paramNode.Attributes.Append(paramIdAttribute);

                    XmlAttribute paramSubIndexAttribute = xmlZennetraDoc.CreateAttribute("subindex");
                    // A parameter with no sub-index still gets the subindex attribute, with an
                    // empty string as its value.
                    paramSubIndexAttribute.InnerText = item.DeviceParameter.ParamSubIndex.HasValue ? item.DeviceParameter.ParamSubIndex.Value.ToString() : "";
                    paramNode.Attributes.Append(paramSubIndexAttribute);

                    // The parser's bean carries the internal, device-side value and its data type,
                    // unlike the entry's own Value, which goes into the value attribute further
                    // down.
                    DeviceParameterDto deviceParameterDto = ioddParser.getBean(item);
                    string value = deviceParameterDto.Value;

                    // Float32T values are normalised to a decimal point, so "1,5" is written as
                    // "1.5" whatever decimal separator the culture produced.
                    if (value != null && "Float32T".Equals(deviceParameterDto.DataType))
                    {
                        value = value.Replace(",", ".");
                    }

                    XmlAttribute internalValueAttribute = xmlZennetraDoc.CreateAttribute("internalValue");
                    internalValueAttribute.InnerText = value;
                    paramNode.Attributes.Append(internalValueAttribute);

                    XmlAttribute paramNameAttribute = xmlZennetraDoc.CreateAttribute("name");
                    // name, value and unit come straight from the edit entry, next to
                    // internalValue taken from the bean.
                    paramNameAttribute.InnerText = item.Name;
                    paramNode.Attributes.Append(paramNameAttribute);

                    XmlAttribute paramValueAttribute = xmlZennetraDoc.CreateAttribute("value");
                    paramValueAttribute.InnerText = item.Value;
                    paramNode.Attributes.Append(paramValueAttribute);

                    XmlAttribute paramValueUnit = xmlZennetraDoc.CreateAttribute("unit");
                    paramValueUnit.InnerText = item.Unit;
                    paramNode.Attributes.Append(paramValueUnit);

                    // For a combobox, the first entry whose key equals the selected value gives
                    // the text attribute; if no key matches, the Param element gets no text
                    // attribute.
                    if (item.isCombobox())
                    {
                        foreach (var combo in item.Combo.ComboboxStringEntryList)
                        {
                            if (combo.Key.Equals(item.Value))
                            {
                                XmlAttribute paramNameAttribute2 = xmlZennetraDoc.CreateAttribute("text");
                                paramNameAttribute2.InnerText = combo.Value;
                                paramNode.Attributes.Append(paramNameAttribute2);
                                break;
                            }
                        }
                    }

                    paramsNode.AppendChild(paramNode);
                }

            }
            return xmlZennetraDoc;
        }

        /// <summary>
        /// Builds the extended export from basicDevice. A device with no sub-devices reuses the
        /// single-sensor layout, while a device with sub-devices gets a Linerecorder_MultiSensor
        /// tree.
        /// </summary>
        private XmlDocument CreateXmlExtended()
        {
            // Guards against use after the first constructor, which leaves basicDevice null.
            if (basicDevice == null)
            {
                throw new ArgumentException("No basicDevice supplied.");
            }

            // This branch overwrites DeviceInfo and ParameterEditEntries, because CreateXml reads
            // only those fields.
            if (!basicDevice.HasSubDevices())
            {
                //we can simply use the oDevice's props
                this.DeviceInfo = this.basicDevice.Device;
                this.ParameterEditEntries = basicDevice.DeviceParameters;
                return CreateXml();
            }

            // This parser belongs to the root device; CreateNodesForSubDevices resolves its own
            // parser for each sub-device.
            IoddParser ioddParser = IoddParser.GetInstance(basicDevice.Device.ProductId, basicDevice.Device.DeviceId, basicDevice.Device.VendorId, ServiceIoddParameters.getDefaultCulture());

            XmlDocument oDoc = new XmlDocument();

            XmlNode docNode = oDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

            oDoc.AppendChild(docNode);

            // Layout: Version, then Devices holding a single root Device with its Sensor and
            // Parameters, then a nested Devices element for its children.
            XmlNode packageNode = oDoc.CreateElement("Linerecorder_MultiSensor");
            XmlNode packageVersionNode = oDoc.CreateElement("Version");
            XmlNode packageDevicesNode = oDoc.CreateElement("Devices");
            XmlNode deviceNode = oDoc.CreateElement("Device");
            XmlNode deviceSensorNode = oDoc.CreateElement("Sensor");
            XmlNode deviceSensorVendorNode = oDoc.CreateElement("VendorId");
            XmlNode deviceSensorModelNode = oDoc.CreateElement("DeviceId");
            XmlNode deviceSensorDeviceIdNode = oDoc.CreateElement("ProductId");
            XmlNode deviceParamsNode = oDoc.CreateElement("Parameters");

            packageVersionNode.InnerText = GetVersion().ToString();
            deviceSensorVendorNode.InnerText = basicDevice.Device.VendorId;
            deviceSensorModelNode.InnerText = basicDevice.Device.DeviceId;
            deviceSensorDeviceIdNode.InnerText = basicDevice.Device.ProductId;

            XmlAttribute xmlns = oDoc.CreateAttribute("xmlns");
            xmlns.InnerText = "http://www.zennetra.com/datalink/LinerecorderSensor4";
            packageNode.Attributes.Append(xmlns);

            oDoc.AppendChild(packageNode);
            packageNode.AppendChild(packageVersionNode);
            packageNode.AppendChild(packageDevicesNode);

            packageDevicesNode.AppendChild(deviceNode);

            deviceNode.AppendChild(deviceSensorNode);
            deviceSensorNode.AppendChild(deviceSensorVendorNode);
            deviceSensorNode.AppendChild(deviceSensorModelNode);
            deviceSensorNode.AppendChild(deviceSensorDeviceIdNode);

            // The root device's Parameters are filled by the same per-parameter steps as in
            // CreateXml, and validation errors here also carry no port.
            deviceNode.AppendChild(deviceParamsNode);

            foreach (var item in basicDevice.DeviceParameters)
            {
                if (IsParameterExportable(item))
                {
                    CheckParameterValidity(item, basicDevice.Device.VendorId, basicDevice.Device.DeviceId, basicDevice.Device.ProductId);

                    XmlNode paramNode = oDoc.CreateElement("Param");

                    XmlAttribute paramIdAttribute = oDoc.CreateAttribute("id");
                    paramIdAttribute.InnerText = item.DeviceParameter.DataId;
                    paramNode.Attributes.Append(paramIdAttribute);

                    XmlAttribute paramSubIndexAttribute = oDoc.CreateAttribute("subindex");
                    paramSubIndexAttribute.InnerText = item.DeviceParameter.ParamSubIndex.HasValue ? item.DeviceParameter.ParamSubIndex.Value.ToString() : "";
                    paramNode.Attributes.Append(paramSubIndexAttribute);

                    DeviceParameterDto bean = ioddParser.getBean(item);
                    string value = bean.Value;

                    if (value != null && "Float32T".Equals(bean.DataType))
                    {
                        value = value.Replace(",", ".");
                    }

                    XmlAttribute internalValueAttribute = oDoc.CreateAttribute("internalValue");
                    internalValueAttribute.InnerText = value;
                    paramNode.Attributes.Append(internalValueAttribute);

                    XmlAttribute paramNameAttribute = oDoc.CreateAttribute("name");
                    paramNameAttribute.InnerText = item.Name;
                    paramNode.Attributes.Append(paramNameAttribute);

                    XmlAttribute paramValueAttribute = oDoc.CreateAttribute("value");
                    paramValueAttribute.InnerText = item.Value;
                    paramNode.Attributes.Append(paramValueAttribute);

                    XmlAttribute paramValueUnit = oDoc.CreateAttribute("unit");
                    paramValueUnit.InnerText = item.Unit;
                    paramNode.Attributes.Append(paramValueUnit);

                    if (item.isCombobox())
                    {
                        foreach (var combo in item.Combo.ComboboxStringEntryList)
                        {
                            if (combo.Key.Equals(item.Value))
                            {
                                XmlAttribute paramNameAttribute2 = oDoc.CreateAttribute("text");
                                paramNameAttribute2.InnerText = combo.Value;
                                paramNode.Attributes.Append(paramNameAttribute2);
                                break;
                            }
                        }
                    }

                    deviceParamsNode.AppendChild(paramNode);
                }

            }

            // The nested Devices element of the root is always added in this branch, since
            // HasSubDevices was true to get here.
            XmlNode subdevicesNode = oDoc.CreateElement("Devices");
            deviceNode.AppendChild(subdevicesNode);

            // Each sub-device becomes a Device element, in SubDevices order, and its own children
            // are handled through recursion.
            foreach (DeviceSearchExtendedDto item in basicDevice.SubDevices)
            {
                subdevicesNode.AppendChild(this.CreateNodesForSubDevices(item, oDoc, ioddParser));
            }

            return oDoc;
        }

        /// <summary>
        /// Builds one Device element for a sub-device and, through recursion, for every descendant.
        /// The nodes are created in the shared document oDoc, and the returned element is attached
        /// by the caller.
        /// </summary>
        private XmlNode CreateNodesForSubDevices(DeviceSearchExtendedDto oSubDevice, XmlDocument oDoc, IoddParser ioddParser)
        {
            // The incoming parser parameter is replaced by one for this sub-device's ids, so its
            // parameters are converted with the matching device description, and that parser is
            // passed on to its children.
            ioddParser = IoddParser.GetInstance(oSubDevice.Device.ProductId, oSubDevice.Device.DeviceId, oSubDevice.Device.VendorId, ServiceIoddParameters.getDefaultCulture());

            XmlNode deviceNode = oDoc.CreateElement("Device");
            XmlNode deviceSensorNode = oDoc.CreateElement("Sensor");
            XmlNode deviceSensorVendorNode = oDoc.CreateElement("VendorId");
            deviceSensorVendorNode.InnerText = oSubDevice.Device.VendorId;
            XmlNode deviceSensorModelNode = oDoc.CreateElement("DeviceId");
            deviceSensorModelNode.InnerText = oSubDevice.Device.DeviceId;
            XmlNode deviceSensorDeviceIdNode = oDoc.CreateElement("ProductId");
            deviceSensorDeviceIdNode.InnerText = oSubDevice.Device.ProductId;

            // Only sub-device nodes carry a Port element, placed between Sensor and Parameters and
            // taken from SubPort.
            XmlNode deviceSensorPortNode = oDoc.CreateElement("Port");
            deviceSensorPortNode.InnerText = oSubDevice.SubPort;

            XmlNode deviceParamsNode = oDoc.CreateElement("Parameters");

            deviceNode.AppendChild(deviceSensorNode);
            deviceSensorNode.AppendChild(deviceSensorVendorNode);
            deviceSensorNode.AppendChild(deviceSensorModelNode);
            deviceSensorNode.AppendChild(deviceSensorDeviceIdNode);
            //add port node
            deviceNode.AppendChild(deviceSensorPortNode);

            deviceNode.AppendChild(deviceParamsNode);

            foreach (var item in oSubDevice.DeviceParameters)
            {
                if (IsParameterExportable(item))
                {
                    // The port is passed to validation, so an exception raised for a sub-device
                    // names the port it sits on.
                    this.CheckParameterValidity(item, oSubDevice.Device.VendorId, oSubDevice.Device.DeviceId, oSubDevice.Device.ProductId, oSubDevice.SubPort);

                    XmlNode paramNode = oDoc.CreateElement("Param");

                    XmlAttribute paramIdAttribute = oDoc.CreateAttribute("id");
                    paramIdAttribute.InnerText = item.DeviceParameter.DataId;
                    paramNode.Attributes.Append(paramIdAttribute);

                    XmlAttribute paramSubIndexAttribute = oDoc.CreateAttribute("subindex");
                    paramSubIndexAttribute.InnerText = item.DeviceParameter.ParamSubIndex.HasValue ? item.DeviceParameter.ParamSubIndex.Value.ToString() : "";
                    paramNode.Attributes.Append(paramSubIndexAttribute);

                    DeviceParameterDto bean = ioddParser.getBean(item);
                    string value = bean.Value;

                    if (value != null && "Float32T".Equals(bean.DataType))
                    {
                        value = value.Replace(",", ".");
                    }

                    XmlAttribute internalValueAttribute = oDoc.CreateAttribute("internalValue");
                    internalValueAttribute.InnerText = value;
                    paramNode.Attributes.Append(internalValueAttribute);

                    XmlAttribute paramNameAttribute = oDoc.CreateAttribute("name");
                    paramNameAttribute.InnerText = item.Name;
                    paramNode.Attributes.Append(paramNameAttribute);

                    XmlAttribute paramValueAttribute = oDoc.CreateAttribute("value");
                    paramValueAttribute.InnerText = item.Value;
                    paramNode.Attributes.Append(paramValueAttribute);

                    XmlAttribute paramValueUnit = oDoc.CreateAttribute("unit");
                    paramValueUnit.InnerText = item.Unit;
                    paramNode.Attributes.Append(paramValueUnit);

                    if (item.isCombobox())
                    {
                        foreach (var combo in item.Combo.ComboboxStringEntryList)
                        {
                            if (combo.Key.Equals(item.Value))
                            {
                                XmlAttribute paramNameAttribute2 = oDoc.CreateAttribute("text");
                                paramNameAttribute2.InnerText = combo.Value;
                                paramNode.Attributes.Append(paramNameAttribute2);
                                break;
                            }
                        }
                    }

                    deviceParamsNode.AppendChild(paramNode);
                }
            }

            // Unlike the root, a sub-device gets a nested Devices element only when it has
            // children, so leaf devices carry no empty Devices element.
            if (oSubDevice.HasSubDevices())
            {
                XmlNode subdevicesNode = oDoc.CreateElement("Devices");
                deviceNode.AppendChild(subdevicesNode);

                foreach (DeviceSearchExtendedDto subsub in oSubDevice.SubDevices)
                {
                    subdevicesNode.AppendChild(this.CreateNodesForSubDevices(subsub, oDoc, ioddParser));
                }
            }

            return deviceNode;
        }

        /// <summary>
        /// Saves the document into memory with indentation, using a UTF-8 encoding that writes no
        /// byte order mark, and returns the resulting bytes.
        /// </summary>
        private static byte[] ToIndentedDocument(XmlDocument doc)
        {
            using (var entryStreamWithEncoding = new MemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(entryStreamWithEncoding, new UTF8Encoding(false)) { Formatting = Formatting.Indented })
                {
                    doc.Save(writer);
                    // The bytes are copied out while the stream is still open, because the using
                    // blocks close it once the method returns.
                    return entryStreamWithEncoding.ToArray();
                }
            }
        }

        /// <summary>
        /// Valid only after the first constructor, because CreateXml reads DeviceInfo and
        /// ParameterEditEntries.
        /// </summary>
        public byte[] CreateParameterFile()
        {
            return ToIndentedDocument(CreateXml());
        }

        /// <summary>
        /// Valid only after the DeviceSearchExtendedDto constructor; otherwise CreateXmlExtended
        /// throws ArgumentException.
        /// </summary>
        public byte[] CreateParameterFileExtended()
        {
            return ToIndentedDocument(CreateXmlExtended());
        }

        /// <summary>
        /// A parameter is exported only when its DeviceParameter reports no error and the entry is
        /// not a button.
        /// </summary>
        private Boolean IsParameterExportable(DeviceParameterEditEntryDto ee)
        {
            return !ee.DeviceParameter.isError() && !ee.isButton();
        }

        /// <summary>
        /// Overload for top-level devices, which have no port, so any validation exception is built
        /// with a null port.
        /// </summary>
        private void CheckParameterValidity(DeviceParameterEditEntryDto editEntry, String vendorId, String deviceId, String productId)
        {
            CheckParameterValidity(editEntry, vendorId, deviceId, productId, null);
        }

        private void CheckParameterValidity(DeviceParameterEditEntryDto editEntry, String vendorId, String deviceId, String productId, String port)
        {
            // Entries marked as invalid-empty and read-only entries skip every check, so they are
            // exported without validation.
            if (editEntry.IsInvalidEmptyValue() || editEntry.ReadOnly)
            {
                return;
            }

            // Validation resolves a separate parser, whose culture comes from generateCultureInfo
            // rather than the default culture used when the file is built.
            IoddParser ioddParser =
                IoddParser.GetInstance(productId, deviceId, vendorId,
                    ServiceIoddParameters.generateCultureInfo(""));
            DeviceParameterDto currentValue = ioddParser.getBean(editEntry);

            // A StringT entry is checked only against its length limit and then returns, so the
            // general validation at the end never runs for strings.
            if ("StringT".Equals(currentValue.DataType))
            {
                double? bitLength;
                if (editEntry.MaxValue != null)
                {
                    bitLength = editEntry.MaxValue;
                    // MaxValue is converted to an integer string for the type object, and the byte
                    // count of the UTF-8 encoded value is compared with MaxValue itself; with
                    // MaxValue 8, a value that encodes to 10 bytes throws ERROR_TOOLONG.
                    DataTypeStringT dts = new DataTypeStringT(Convert.ToInt32(bitLength.Value).ToString(), "UTF-8");
                    double numberOfBytes = dts.GetByteCountOfValue(currentValue.Value);
                    if (numberOfBytes > editEntry.MaxValue && bitLength != null)
                    {
                        throw new DeviceParameterValidationException(ParameterValidation.ERROR_TOOLONG, editEntry, port);
                    }
                }
                // This return also covers a StringT entry without MaxValue, which then passes with
                // no check at all.
                return;
            }

            // An OctetStringT entry with MaxValue is length-checked first; if it fits, it goes on
            // to the general validation below, unlike StringT.
            if ("OctetStringT".Equals(currentValue.DataType) && editEntry.MaxValue != null)
            {
                var bitLength = editEntry.MaxValue;
                DataTypeOctetStringT dts = new DataTypeOctetStringT(Convert.ToInt32(bitLength.Value).ToString());
                var numberOfBytes = dts.GetOctetCount(currentValue.Value);
                // The octet count of the value is compared with MaxValue, so a limit of 4 rejects
                // a value that counts 5 octets.
                if (numberOfBytes > editEntry.MaxValue && bitLength != null)
                {
                    throw new DeviceParameterValidationException(ParameterValidation.ERROR_TOOLONG, editEntry, port);
                }
            }

            // For every other type, and for octet strings that fit, the parser's validation result
            // decides, and an invalid result is put into the exception together with the entry and
            // port.
            var result = ioddParser.getValidation(currentValue);
            if (!ioddParser.isValueValid(result))
            {
                throw new DeviceParameterValidationException(result, editEntry, port);
            }
        }
    }
}
