/*
 * Wraps XPath queries over IODD XML. A file is loaded into an XPathDocument, and a namespace
 * manager binds the prefix "none" to whichever IODD schema namespace the document contains. Each
 * helper selects with that manager and returns every value, the first value, an iterator or the
 * first node. The FileInfo overloads reload and reparse the file on every call, so running
 * repeated queries through the navigator overloads avoids that cost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    /// <summary>
    /// Interpretation and navigation of IODD within xpath.
    /// </summary>
    class XpathParsing {

        public const String IODD_1_01_NAMESPACE = "http://www.io-link.com/IODD/2009/11";
        public const String IODD_1_1_NAMESPACE = "http://www.io-link.com/IODD/2010/10";
        public const String IODD_TYPE_NAMESPACE = "http://www.w3.org/2001/XMLSchema-instance";

        private XpathParsing() { }

        /// <summary>
        /// Returns a navigator at the document's root node. Building the XPathDocument throws if
        /// the file is missing or is not well-formed XML.
        /// </summary>
        public static XPathNavigator getElementFromFile(FileInfo file) {
            XPathDocument doc = new XPathDocument(file.FullName);
            XPathNavigator navi = doc.CreateNavigator();
            navi.MoveToRoot();
            return navi.SelectSingleNode("/");
        }

        /// <summary>
        /// Searches the navigator's inner XML text for the 1.1 URI and falls back to the 1.0.1 URI
        /// when it is absent. A 1.1 URI anywhere in the subtree, even in text content, therefore
        /// selects 1.1. Queries must put the "none:" prefix on IODD element names. The manager is
        /// rebuilt for every query.
        /// </summary>
        public static System.Xml.XmlNamespaceManager getXmlNamespaceManagerFromNavigator(XPathNavigator navi) {
            System.Xml.XmlNamespaceManager nsManager = new System.Xml.XmlNamespaceManager(navi.NameTable);
            String namespaceString = IODD_1_01_NAMESPACE;
            if (navi.InnerXml.Contains(IODD_1_1_NAMESPACE)) {
                namespaceString = IODD_1_1_NAMESPACE;
            }
            nsManager.AddNamespace("none", namespaceString);
            nsManager.AddNamespace("xsi", IODD_TYPE_NAMESPACE);
            return nsManager;
        }

        public static List<String> getAttributeList(FileInfo file, string xpath) {
            return getAttributeList(getElementFromFile(file), xpath);
        }

        /// <summary>
        /// Collects the string value of each selected node in document order. No match gives an
        /// empty list, not null.
        /// </summary>
        public static List<String> getAttributeList(XPathNavigator element, string xpath) {
            List<String> attributeList = new List<String>();
            System.Xml.XmlNamespaceManager nsManager = getXmlNamespaceManagerFromNavigator(element);
            XPathNodeIterator attributes = element.Select(xpath, nsManager);
            while (attributes.MoveNext()) {
                attributeList.Add(attributes.Current.Value);
            }
            return attributeList;
        }

        public static string getFirstAttribute(FileInfo file, string xpath) {
            return getFirstAttribute(getElementFromFile(file), xpath);
        }

        /// <summary>
        /// Returns the value of the first match, or null when nothing matches; the loop returns on
        /// its first pass.
        /// </summary>
        public static string getFirstAttribute(XPathNavigator element, string xpath) {
            System.Xml.XmlNamespaceManager nsManager = getXmlNamespaceManagerFromNavigator(element);
            XPathNodeIterator attributes = element.Select(xpath, nsManager);
            while (attributes.MoveNext()) {
                return attributes.Current.Value;
            }
            return null;
        }

        /// <summary>
        /// Convert.ToInt32 turns a null string into 0, so a missing attribute reads as 0.
        /// Non-numeric text throws FormatException.
        /// </summary>
        public static int getFirstAttributeAsInteger(XPathNavigator element, string xpath) {
            return Convert.ToInt32(getFirstAttribute(element, xpath));
        }

        public static XPathNodeIterator getElementList(FileInfo file, string xpath) {
            return getElementList(getElementFromFile(file), xpath);
        }

        /// <summary>
        /// The iterator starts before the first node, so callers must call MoveNext before reading
        /// Current.
        /// </summary>
        public static XPathNodeIterator getElementList(XPathNavigator element, string xpath) {
            System.Xml.XmlNamespaceManager nsManager = getXmlNamespaceManagerFromNavigator(element);
            return element.Select(xpath, nsManager);
        }

        public static XPathNavigator getFirstElement(FileInfo file, string xpath) {
            return getFirstElement(getElementFromFile(file), xpath);
        }

        /// <summary>
        /// Returns null when nothing matches; IoddStandardDefinition uses that null as its test.
        /// </summary>
        public static XPathNavigator getFirstElement(XPathNavigator element, string xpath) {
            System.Xml.XmlNamespaceManager nsManager = getXmlNamespaceManagerFromNavigator(element);
            XPathNodeIterator subElements = element.Select(xpath, nsManager);
            while (subElements.MoveNext()) {
                return subElements.Current;
            }
            return null;
        }
        
    }

}
