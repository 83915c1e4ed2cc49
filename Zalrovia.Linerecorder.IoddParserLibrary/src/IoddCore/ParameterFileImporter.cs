/*
 * Reads a Linerecorder sensor parameter file given as an XmlDocument. The constructor decides
 * which file generation the document is and throws a ZennetraDefaultException when its format or
 * version is not accepted. It copies the document into an XPathDocument plus a namespace manager,
 * and every later XPath query runs against that snapshot through the "none" prefix. The public
 * readers take vendor, device and product ids from the file and ask an IoddParser for that
 * device's factory defaults. They overwrite the values of defaults matched by Param entries in the
 * file and build edit entries from the result. getExtendedFileContent also handles the
 * multi-sensor layout and walks nested gateway devices recursively through addSubDevices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Microsoft.Extensions.Logging;


namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore
{
    /// <summary>
    /// An instance is bound to one document, and a constructor that returns without throwing means
    /// the document passed one of the three format checks and that format's version check.
    /// </summary>
    internal class ParameterFileImporter
    {
        /// <summary>
        /// Minimum for the legacy format, compared as a whole number: a Version of 421 is rejected,
        /// while 422 or higher passes.
        /// </summary>
        private const int SUPPORTED_MIN_VERSION_LR3 = 422;
        /// <summary>
        /// Minimums for the two schema-based formats, parsed with System.Version; the compatibility
        /// checks below show how shorter version strings compare against them.
        /// </summary>
        private const string SUPPORTED_MIN_VERSION_LR4_IODDPLUGIN = "1.0.0.0";
        private const string SUPPORTED_MIN_VERSION_LR5_IODDPLUGIN = "1.0.0.0";
        /// <summary>
        /// Target namespace the schemas are registered under; the schema checks treat a root
        /// element in any other namespace as not matching.
        /// </summary>
        public const string XML_NAMESPACE = "http://www.zennetra.com/datalink/LinerecorderSensor4";
        /// <summary>
        /// Shared between ValidationEventHandler, which increments it, and the schema checks, which
        /// reset it to zero before validating and read it afterwards.
        /// </summary>
        private int XsdValidationErrorCounter;
        private XPathDocument XPathDoc;
        /// <summary>
        /// Binds the prefix "none" used by every XPath expression in this class; it is built once
        /// in the constructor.
        /// </summary>
        private XmlNamespaceManager XmlNamespaceMan;

        private ILogger<ParameterFileImporter> _logger;

        /* public */
        public ParameterFileImporter(XmlDocument doc)
        {
            _logger = IoddServiceFactory.GetLogger<ParameterFileImporter>();

            // The XPathDocument and namespace manager must exist before getVersionV5 runs, because
            // it queries them; the version is read once here and then judged by the rule of
            // whichever format matches.
            XmlNodeReader nodeReader = new XmlNodeReader(doc);
            XPathDoc = new XPathDocument(nodeReader);

            string namespaceDoc = doc.DocumentElement.NamespaceURI;
            // The document's namespace only decides whether "none" is bound to XML_NAMESPACE or to
            // the empty string.
            XmlNamespaceMan = getXmlNamespaceManagerFromNavigator(XPathDoc.CreateNavigator(), namespaceDoc);

            // Takes the first Version element anywhere in the document, so the same call serves
            // single-sensor and multi-sensor layouts.
            string versionDoc = getVersionV5();
            string xsdFileContentV4 = Zalrovia.Linerecorder.IoddParserLibrary.Properties.Resources.LinerecorderParameterFileSchemaV4;
            // Line breaks are stripped from the schema text before it is parsed, and the same is
            // done for the V5 schema below.
            xsdFileContentV4 = xsdFileContentV4.Replace(Environment.NewLine, "");
            // Tries the V4 schema first with the same validation routine used for V5. Only if that
            // fails is the V5 schema tried, and only if both fail is the text-based legacy check
            // used. Each branch applies its own version rule to the same versionDoc.
            if (isXmlVsV5XsdValid(doc, xsdFileContentV4))
            {
                if (!isCompatibleVersionLinerecSensor4(versionDoc))
                {
                    // The format matched but the version is below the minimum, so a different
                    // error code is raised than for an unrecognized format.
                    throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileLessVersion);
                }
            }
            else
            {
                string xsdFileContentV5 = Zalrovia.Linerecorder.IoddParserLibrary.Properties.Resources.LinerecorderParameterFileSchemaV5;
                xsdFileContentV5 = xsdFileContentV5.Replace(Environment.NewLine, "");
                if (isXmlVsV5XsdValid(doc, xsdFileContentV5))
                {
                    if (!isCompatibleVersionLinerecSensor5(versionDoc))
                    {
                        throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileLessVersion);
                    }
                }
                else
                {
                    // A document that matches neither schema ends up here, including one whose
                    // root is outside XML_NAMESPACE. If it also lacks the legacy markers, it is
                    // rejected as invalid format.
                    if (!isOldLinerec3ParameterFile())
                    {
                        throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileInvalidFormat);
                    }

                    if (!isCompatibleVersionLinerecSensor3(versionDoc))
                    {
                        throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileLessVersion);
                    }
                }
            }
        }

        /// <summary>
        /// Recognizes the legacy format by text matching on the serialized root content, not by
        /// schema. The markup must start with the Linerecorder_Sensor opening tag, end with its
        /// closing tag, and contain the Version, Sensor, VendorId, DeviceId, ProductId, Parameters
        /// and Param tag openings. Because these are substring checks, "&lt;Param" is also
        /// satisfied by "&lt;Parameters", and neither nesting nor order is checked.
        /// </summary>
        private bool isOldLinerec3ParameterFile()
        {
            // Selecting "/" yields exactly the root node, so the loop body runs once and bRes
            // holds its result.
            XPathNodeIterator nodeIt = XPathDoc.CreateNavigator().Select("/");

            bool bRes = false;
            while (nodeIt.MoveNext())
            {
                // A comment or processing instruction before the root element is part of the
                // root's InnerXml and makes StartsWith fail.
                bool bXmlDeclaration = nodeIt.Current.InnerXml.StartsWith("<Linerecorder_Sensor");
                bool bXmlDeclaration2 = nodeIt.Current.InnerXml.EndsWith("</Linerecorder_Sensor>");
                bool bVersion = nodeIt.Current.InnerXml.Contains("<Version");
                bool bSensor = nodeIt.Current.InnerXml.Contains("<Sensor") && nodeIt.Current.InnerXml.Contains("<VendorId") && nodeIt.Current.InnerXml.Contains("<DeviceId") && nodeIt.Current.InnerXml.Contains("<ProductId");
                bool bParameters = nodeIt.Current.InnerXml.Contains("<Parameters") && nodeIt.Current.InnerXml.Contains("<Param");

                bRes = bXmlDeclaration && bXmlDeclaration2 && bVersion && bSensor && bParameters;
            }
            return bRes;
        }

        /// <summary>
        /// Looks for Version only directly under Linerecorder_Sensor, whereas getVersionV5 accepts
        /// it at any depth.
        /// </summary>
        private string getVersion()
        {
            XPathNodeIterator nodeIt = XPathDoc.CreateNavigator().Select("/none:Linerecorder_Sensor/none:Version", XmlNamespaceMan);
            nodeIt.MoveNext();
            return nodeIt.Current.Value;
        }

        private string getVersionV5()
        {
            // "//" returns matches in document order, so when several Version elements exist the
            // first one is used.
            XPathNodeIterator nodeIt = XPathDoc.CreateNavigator().Select("//none:Version", XmlNamespaceMan);
            nodeIt.MoveNext();
            return nodeIt.Current.Value;
        }

        private bool isCompatibleVersionLinerecSensor5(string versionDoc)
        {
            try
            {
                Version vDoc = new Version(versionDoc);
                Version vRef = new Version(SUPPORTED_MIN_VERSION_LR5_IODDPLUGIN);

                if (vDoc.CompareTo(vRef) >= 0)
                {
                    //version ok
                    return true;
                }
                else
                {
                    //got version is too old
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same rule as the V5 check, applied against the V4 minimum, which has the same value.
        /// </summary>
        private bool isCompatibleVersionLinerecSensor4(string versionDoc)
        {
            try
            {
                Version vDoc = new Version(versionDoc);
                Version vRef = new Version(SUPPORTED_MIN_VERSION_LR4_IODDPLUGIN);

                if (vDoc.CompareTo(vRef) >= 0)
                {
                    //version ok
                    return true;
                }
                else
                {
                    //got version is too old
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Example: "430" passes and "421" fails, and " 422 " passes because Convert.ToInt32
        /// accepts surrounding whitespace. A null string converts to 0 and fails, while letters or
        /// a decimal point throw and also yield false.
        /// </summary>
        private bool isCompatibleVersionLinerecSensor3(string versionDoc)
        {
            try
            {
                int document_Version = Convert.ToInt32(versionDoc);
                if (document_Version >= SUPPORTED_MIN_VERSION_LR3)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a parameter file is a valid v4-xml file
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private bool isXmlVsXsdValid(XmlDocument doc)
        {
            // Follows the same steps as isXmlVsV5XsdValid, with the V4 schema fixed instead of
            // passed in.
            try
            {
                String xsdFileContent;
                xsdFileContent = Zalrovia.Linerecorder.IoddParserLibrary.Properties.Resources.LinerecorderParameterFileSchemaV4;
                xsdFileContent = xsdFileContent.Replace(Environment.NewLine, "");

                XsdValidationErrorCounter = 0;
                if (!XML_NAMESPACE.Equals(doc.DocumentElement.NamespaceURI))
                {
                    throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileInvalidFormat);
                }
                XmlReaderSettings settings = new XmlReaderSettings();

                XmlTextReader textReader = new XmlTextReader(new StringReader(xsdFileContent));
                settings.Schemas.Add(XML_NAMESPACE, textReader);

                settings.ValidationType = ValidationType.Schema;

                XmlReader rdr = XmlReader.Create(new XmlNodeReader(doc), settings);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(rdr);

                ValidationEventHandler eventHandler = new ValidationEventHandler(ValidationEventHandler);
                xmlDoc.Validate(eventHandler);

                if (XsdValidationErrorCounter > 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a parameter file is a valid v5-xml file
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private bool isXmlVsV5XsdValid(XmlDocument doc, String xsdFileContent)
        {
            try
            {
                // Reset first, because the counter is shared and an earlier validation may have
                // left a count in it.
                XsdValidationErrorCounter = 0;
                if (!XML_NAMESPACE.Equals(doc.DocumentElement.NamespaceURI))
                {
                    // Thrown inside the try, so the catch below turns it into a false result
                    // instead of letting it propagate.
                    throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileInvalidFormat);
                }
                XmlReaderSettings settings = new XmlReaderSettings();

                XmlTextReader textReader = new XmlTextReader(new StringReader(xsdFileContent));
                settings.Schemas.Add(XML_NAMESPACE, textReader);

                settings.ValidationType = ValidationType.Schema;

                // Loading through a schema-validating reader that has no handler on its settings
                // makes the first validation error throw, and the catch turns that into false. A
                // document that loads is then validated again with Validate, so that its errors
                // and warnings reach ValidationEventHandler.
                XmlReader rdr = XmlReader.Create(new XmlNodeReader(doc), settings);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(rdr);

                ValidationEventHandler eventHandler = new ValidationEventHandler(ValidationEventHandler);
                xmlDoc.Validate(eventHandler);

                // Warnings also increment the counter, so a single warning is enough to make the
                // document fail this format.
                if (XsdValidationErrorCounter > 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs each message and counts it; XmlSeverityType has only Error and Warning, so every
        /// call increments the counter.
        /// </summary>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    _logger.LogError("Error sensor lrp-file import: {0}", e.Message);
                    XsdValidationErrorCounter++;
                    break;
                case XmlSeverityType.Warning:
                    _logger.LogWarning("Warning sensor lrp-file import: {0}", e.Message);
                    XsdValidationErrorCounter++;
                    break;
            }
        }

        /// <summary>
        /// When the document has any non-empty namespace, "none" is bound to XML_NAMESPACE rather
        /// than to the document's own namespace, so a document in another namespace gets no
        /// matches. Without a namespace, "none" is bound to the empty string.
        /// </summary>
        private XmlNamespaceManager getXmlNamespaceManagerFromNavigator(XPathNavigator navi, string xmlNamespace)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(navi.NameTable);
            if (!string.IsNullOrEmpty(xmlNamespace))
            {
                nsmgr.AddNamespace("none", XML_NAMESPACE);
            }
            else
            {
                nsmgr.AddNamespace("none", "");
            }
            return nsmgr;
        }

        /// <summary>
        /// Reads the first VendorId, DeviceId and ProductId under Linerecorder_Sensor/Sensor, so it
        /// applies to the single-sensor layout only. The ids go to the parser in product, device,
        /// vendor order. The returned parser supplies the localized description, vendor name,
        /// product name and device family.
        /// </summary>
        private IoddDeviceInfoDto getDeviceInfo(CultureInfo ci)
        {
            XPathNavigator nav = XPathDoc.CreateNavigator();
            XPathNodeIterator nav_child_devVendorId = nav.Select("/none:Linerecorder_Sensor/none:Sensor/none:VendorId", XmlNamespaceMan);
            nav_child_devVendorId.MoveNext();
            XPathNodeIterator nav_child_devDeviceId = nav.Select("/none:Linerecorder_Sensor/none:Sensor/none:DeviceId", XmlNamespaceMan);
            nav_child_devDeviceId.MoveNext();
            XPathNodeIterator nav_child_devProductId = nav.Select("/none:Linerecorder_Sensor/none:Sensor/none:ProductId", XmlNamespaceMan);
            nav_child_devProductId.MoveNext();
            string vendorId_Doc = nav_child_devVendorId.Current.Value;
            string deviceId_Doc = nav_child_devDeviceId.Current.Value;
            string productId_Doc = nav_child_devProductId.Current.Value;

            // This is the only reader that obtains its parser through IoddFilesManager; the others
            // call IoddParser.GetInstance.
            IoddParser parser = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId_Doc, deviceId_Doc, vendorId_Doc, ci);

            IoddDeviceInfoDto resDto = new IoddDeviceInfoDto(vendorId_Doc, deviceId_Doc, productId_Doc);
            resDto.Description = parser.getDescriptionLocalized();
            resDto.VendorName = parser.getVendorName();
            resDto.ProductName = parser.GetProductIdNative();
            resDto.DeviceFamily = parser.getDeviceFamilyLocalized();
            return resDto;
        }

        /// <summary>
        /// Returns a tree of results. The single-sensor layout is detected by the absence of
        /// Linerecorder_MultiSensor/Devices and answered with one device and no sub-devices.
        /// Otherwise the first device's ids describe the top node, and Device elements nested in
        /// Devices become sub-devices.
        /// </summary>
        public HierarchicalParameterFileInfoDto getExtendedFileContent(CultureInfo ci)
        {
            HierarchicalParameterFileInfoDto oParameterFileHeader = new HierarchicalParameterFileInfoDto();

            XPathNavigator nav = XPathDoc.CreateNavigator();
            string strNavPathDevice = "/none:Linerecorder_MultiSensor/none:Devices";
            XPathNodeIterator nav_child_dev = nav.Select(strNavPathDevice, XmlNamespaceMan);

            List<string> vddList = new List<string>();
            if (nav_child_dev.Count == 0)
            {
                //normal sensor file, no gateway data entry
                nav_child_dev = nav.Select("/none:Linerecorder_Sensor/none:Sensor", XmlNamespaceMan);
                nav_child_dev.MoveNext();

                oParameterFileHeader.oDevice = getDeviceInfo(ci);
                // Reuses the same helpers as getFileContent, so this branch yields the same device
                // and parameters, plus bGateway false and an empty port.
                oParameterFileHeader.loParameters = getParameters(oParameterFileHeader.oDevice.VendorId, oParameterFileHeader.oDevice.DeviceId, oParameterFileHeader.oDevice.ProductId, ci);
                oParameterFileHeader.loParameterEditEntries = generateEditEntriesFromParameters(oParameterFileHeader.loParameters, oParameterFileHeader.oDevice.VendorId, oParameterFileHeader.oDevice.DeviceId, oParameterFileHeader.oDevice.ProductId, ci);
                oParameterFileHeader.bGateway = false;
                oParameterFileHeader.sPortId = string.Empty;
                return oParameterFileHeader;
            }

            nav_child_dev.MoveNext();
            // Each Select returns matches from every Device under Devices in document order;
            // MoveNext takes the first, so the top node is described by the first device's sensor
            // ids.
            XPathNodeIterator nav_child_devVendorId = nav.Select(strNavPathDevice + "/none:Device/none:Sensor/none:VendorId", XmlNamespaceMan);
            nav_child_devVendorId.MoveNext();
            XPathNodeIterator nav_child_devDeviceId = nav.Select(strNavPathDevice + "/none:Device/none:Sensor/none:DeviceId", XmlNamespaceMan);
            nav_child_devDeviceId.MoveNext();
            XPathNodeIterator nav_child_devProductId = nav.Select(strNavPathDevice + "/none:Device/none:Sensor/none:ProductId", XmlNamespaceMan);
            nav_child_devProductId.MoveNext();
            string vendorId_Doc = nav_child_devVendorId.Current.Value;
            string deviceId_Doc = nav_child_devDeviceId.Current.Value;
            string productId_Doc = nav_child_devProductId.Current.Value;

            vddList.Add(vendorId_Doc + ";" + deviceId_Doc + ";" + productId_Doc);

            // Unlike getDeviceInfo, this path leaves DeviceFamily unset for multi-sensor nodes.
            IoddParser ioddParser = IoddParser.GetInstance(productId_Doc, deviceId_Doc, vendorId_Doc, ci);
            IoddDeviceInfoDto oDevice = new IoddDeviceInfoDto(vendorId_Doc, deviceId_Doc, productId_Doc);
            {
                oDevice.Description = ioddParser.getDescriptionLocalized();
                oDevice.VendorName = ioddParser.getVendorName();
                oDevice.ProductName = ioddParser.GetProductIdNative();
            }
            oParameterFileHeader.oDevice = oDevice;
            // The factory defaults form the full parameter list. Values from the file only
            // overwrite entries they match, and file entries with no match have no effect.
            List<DeviceParameterDto> loDpmd = ioddParser.getFactoryDefaults(false);

            // This path matches Param elements of every top-level Device, and all of them are
            // applied to the first device's defaults list.
            XPathNodeIterator nav_child_param = nav.Select(strNavPathDevice + "/none:Device/none:Parameters/none:Param", XmlNamespaceMan);
            string navPath;
            while (nav_child_param.MoveNext())
            {
                XPathNavigator nav_child2 = nav_child_param.Current;
                string paramId = nav_child2.GetAttribute("id", "");
                string subIndex = nav_child2.GetAttribute("subindex", "");
                string val = nav_child2.GetAttribute("internalValue", "");

                // The same matching rule is used in getParameters and addSubDevices. When the file
                // gives a subindex and the default has one, both id and subindex must agree; when
                // either is missing, the first default with that DataId wins. Example: id "60"
                // with subindex "2" sets only the default whose ParamSubIndex is 2. A subindex
                // that is not an integer makes Convert.ToInt32 throw out of the method.
                foreach (var param_meta in loDpmd)
                {
                    bool subIndexMatch = false;
                    if (!String.IsNullOrEmpty(subIndex) && param_meta.ParamSubIndex != null)
                    {
                        subIndexMatch = (param_meta.ParamSubIndex == Convert.ToInt32(subIndex));
                    }
                    else
                    {
                        subIndexMatch = true;
                    }

                    if (param_meta.DataId.Equals(paramId) && subIndexMatch)
                    {
                        // internalValue is the attribute copied into the default. The break stops
                        // at the first match, so a later default with the same id keeps its
                        // factory value.
                        param_meta.Value = val;
                        break;
                    }
                }
            }
            oParameterFileHeader.loParameters = loDpmd;
            oParameterFileHeader.loParameterEditEntries = generateEditEntriesFromParameters(oParameterFileHeader.loParameters, vendorId_Doc, deviceId_Doc, productId_Doc, ci);

            // Device elements nested under a top-level Device's own Devices element mark the
            // result as a gateway and are added as sub-devices.
            navPath = strNavPathDevice + "/none:Device/none:Devices";
            if (nav.Select(navPath + "/none:Device", XmlNamespaceMan).Count > 0)
            {
                oParameterFileHeader.bGateway = true;
                addSubDevices(navPath, ci, oParameterFileHeader);
            }
            return oParameterFileHeader;
        }

        /// <summary>
        /// Single-sensor counterpart of the parameter loop in getExtendedFileContent: it starts
        /// from the device's factory defaults and overwrites values from
        /// Linerecorder_Sensor/Parameters/Param using the same id and subindex rule.
        /// </summary>
        private List<DeviceParameterDto> getParameters(string vendorId, string deviceId, string productId, CultureInfo ci)
        {
            List<DeviceParameterDto> loDpmd = IoddParser.GetInstance(productId, deviceId, vendorId, ci).getFactoryDefaults(false);

            XPathNavigator nav = XPathDoc.CreateNavigator();
            XPathNodeIterator nav_child = nav.Select("/none:Linerecorder_Sensor/none:Parameters/none:Param", XmlNamespaceMan);

            while (nav_child.MoveNext())
            {
                XPathNavigator nav_child2 = nav_child.Current;
                string paramId = nav_child2.GetAttribute("id", "");
                string subIndex = nav_child2.GetAttribute("subindex", "");
                string val = nav_child2.GetAttribute("internalValue", "");
                string paramName = nav_child2.GetAttribute("name", "");
                string paramValue = nav_child2.GetAttribute("value", "");
                string unit = nav_child2.GetAttribute("unit", "");

                foreach (var param_meta in loDpmd)
                {
                    bool subIndexMatch = false;
                    if (!String.IsNullOrEmpty(subIndex) && param_meta.ParamSubIndex != null)
                    {
                        subIndexMatch = (param_meta.ParamSubIndex == Convert.ToInt32(subIndex));
                    }
                    else
                    {
                        subIndexMatch = true;
                    }
                    if (param_meta.DataId.Equals(paramId) && subIndexMatch)
                    {
                        param_meta.Value = val;
                        break;
                    }
                }
            }

            return loDpmd;
        }

        /// <summary>
        /// Single-sensor read with no device check; every parameter in the defaults list is
        /// returned, write-only ones included.
        /// </summary>
        public ParameterFileInfoDto getFileContent(CultureInfo ci)
        {
            ParameterFileInfoDto oParameterFileInfo = new ParameterFileInfoDto();
            oParameterFileInfo.DeviceInfo = getDeviceInfo(ci);
            oParameterFileInfo.Parameters = getParameters(oParameterFileInfo.DeviceInfo.VendorId, oParameterFileInfo.DeviceInfo.DeviceId, oParameterFileInfo.DeviceInfo.ProductId, ci);
            oParameterFileInfo.ParameterEditEntries = generateEditEntriesFromParameters(oParameterFileInfo.Parameters, oParameterFileInfo.DeviceInfo.VendorId, oParameterFileInfo.DeviceInfo.DeviceId, oParameterFileInfo.DeviceInfo.ProductId, ci);
            return oParameterFileInfo;
        }

        /// <summary>
        /// Checks the file's device against the given ids before reading parameters and throws
        /// IncompatibleDevice if they differ. It also leaves write-only parameters out of both the
        /// parameter list and the edit entries built from it.
        /// </summary>
        public ParameterFileInfoDto getFileContent(string vendorId, string deviceId, string productId, CultureInfo ci)
        {
            ParameterFileInfoDto oParameterFileInfo = new ParameterFileInfoDto();
            oParameterFileInfo.DeviceInfo = getDeviceInfo(ci);

            if (!oParameterFileInfo.DeviceInfo.isDeviceCompatible(vendorId, deviceId, productId, true))
            {
                throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileIncompatibleDevice);
            }

            List<DeviceParameterDto> paramList = getParameters(oParameterFileInfo.DeviceInfo.VendorId, oParameterFileInfo.DeviceInfo.DeviceId, oParameterFileInfo.DeviceInfo.ProductId, ci);
            oParameterFileInfo.Parameters = new List<DeviceParameterDto>();

            // Filtering happens before generateEditEntriesFromParameters, so write-only entries
            // never get edit entries.
            foreach (DeviceParameterDto entry in paramList)
            {
                if (!entry.isWriteOnly())
                {
                    oParameterFileInfo.Parameters.Add(entry);
                }
            }

            oParameterFileInfo.ParameterEditEntries = generateEditEntriesFromParameters(oParameterFileInfo.Parameters, oParameterFileInfo.DeviceInfo.VendorId, oParameterFileInfo.DeviceInfo.DeviceId, oParameterFileInfo.DeviceInfo.ProductId, ci);
            return oParameterFileInfo;
        }

        /// <summary>
        /// Edit entries come from ServiceIoddParameters using only the culture's two-letter
        /// language, so "de-AT" and "de-DE" both give "de".
        /// </summary>
        private List<DeviceParameterEditEntryDto> generateEditEntriesFromParameters(List<DeviceParameterDto> parameters, string vendorId, string deviceId, string productId, CultureInfo ci)
        {
            List<DeviceParameterEditEntryDto> loTempEntries = new List<DeviceParameterEditEntryDto>();
            ServiceIoddParameters SipDummy = new ServiceIoddParameters();

            string sLang = ci.TwoLetterISOLanguageName;
            return SipDummy.GetEditEntriesByParameters(parameters, vendorId, deviceId, productId, sLang);
        }

        /// <summary>
        /// Appends one node to oContentFile.subDevices for each Device under the elements matched
        /// by sBaseAddress, in document order. It recurses for any Device that has its own
        /// Devices/Device children. Sensor ids, Port and parameters are read relative to the
        /// current Device, so each node gets its own defaults list from its own parser.
        /// </summary>
        private void addSubDevices(string sBaseAddress, CultureInfo ci, HierarchicalParameterFileInfoDto oContentFile)
        {
            List<HierarchicalParameterFileInfoDto> oParameterFileHeaders = new List<HierarchicalParameterFileInfoDto>();

            XPathNavigator nav = XPathDoc.CreateNavigator();
            XPathNodeIterator nav_child_dev = nav.Select(sBaseAddress + "/none:Device", XmlNamespaceMan);
            while (nav_child_dev.MoveNext())
            {
                HierarchicalParameterFileInfoDto oParameterFileHeader = new HierarchicalParameterFileInfoDto();

                // SelectSingleNode returns null when an element is absent, so a Device without
                // Sensor, any of the three ids or Port fails here with a NullReferenceException.
                XPathNavigator xpnDevSensor = nav_child_dev.Current.SelectSingleNode("none:Sensor", XmlNamespaceMan);
                string sVendorId = xpnDevSensor.SelectSingleNode("none:VendorId", XmlNamespaceMan).Value;
                string sDeviceId = xpnDevSensor.SelectSingleNode("none:DeviceId", XmlNamespaceMan).Value;
                string sProductId = xpnDevSensor.SelectSingleNode("none:ProductId", XmlNamespaceMan).Value;
                string sPortId = nav_child_dev.Current.SelectSingleNode("none:Port", XmlNamespaceMan).Value;

                IoddParser ioddParser = IoddParser.GetInstance(sProductId, sDeviceId, sVendorId, ci);
                IoddDeviceInfoDto oDevice = new IoddDeviceInfoDto(sVendorId, sDeviceId, sProductId)
                {
                    Description = ioddParser.getDescriptionLocalized(),
                    VendorName = ioddParser.getVendorName(),
                    ProductName = ioddParser.GetProductIdNative()
                };

                oParameterFileHeader.oDevice = oDevice;
                oParameterFileHeader.sPortId = sPortId;

                List<DeviceParameterDto> loDpmd = ioddParser.getFactoryDefaults(false);
                XPathNodeIterator nav_child_param = nav_child_dev.Current.Select("none:Parameters/none:Param", XmlNamespaceMan);
                while (nav_child_param.MoveNext())
                {
                    string paramId = nav_child_param.Current.GetAttribute("id", "");
                    string subIndex = nav_child_param.Current.GetAttribute("subindex", "");
                    string val = nav_child_param.Current.GetAttribute("internalValue", "");

                    foreach (var param_meta in loDpmd)
                    {
                        bool subIndexMatch = false;
                        if (!String.IsNullOrEmpty(subIndex) && param_meta.ParamSubIndex != null)
                        {
                            subIndexMatch = (param_meta.ParamSubIndex == Convert.ToInt32(subIndex));
                        }
                        else
                        {
                            subIndexMatch = true;
                        }

                        if (param_meta.DataId.Equals(paramId) && subIndexMatch)
                        {
                            param_meta.Value = val;
                            break;
                        }
                    }
                }
                oParameterFileHeader.loParameters = loDpmd;
                oParameterFileHeader.loParameterEditEntries = generateEditEntriesFromParameters(oParameterFileHeader.loParameters, sVendorId, sDeviceId, sProductId, ci);

                // check for next level devices by looking for the tag devices
                if (nav_child_dev.Current.Select("none:Devices/none:Device", XmlNamespaceMan).Count > 0)
                {
                    oParameterFileHeader.bGateway = true;
                    // The next base address is rebuilt as an absolute path, using the 1-based
                    // CurrentPosition as predicate. For the third Device under base B, the next
                    // call selects B/none:Device[3]/none:Devices/none:Device.
                    addSubDevices(sBaseAddress + "/none:Device[" + nav_child_dev.CurrentPosition + "]/none:Devices", ci, oParameterFileHeader);
                }

                // Added after any recursion, so a gateway node already holds its own sub-devices
                // when it is attached to its parent.
                oContentFile.subDevices.Add(oParameterFileHeader);
            }
        }
    }
}
