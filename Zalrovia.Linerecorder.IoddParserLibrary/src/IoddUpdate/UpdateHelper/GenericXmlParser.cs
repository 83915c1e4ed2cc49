/*
 * Runs XPath queries over one XML file. Overloads without a navigator reload and reparse the file
 * on every call. Overloads that take a navigator query an already loaded node, so repeated lookups
 * should load once and pass the navigator on. Every query uses a namespace manager that maps the
 * prefix 'none' to the empty namespace URI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper
{
	public class GenericXmlParser
	{
		private FileInfo xmlFile;

		public GenericXmlParser(FileInfo xmlFile)
		{
			this.xmlFile = xmlFile;
		}

		public XPathNavigator GetElementFromFile()
		{
			XPathDocument doc;
			// DTDs are ignored and no resolver is set, so no external resources are fetched while
			// reading.
			XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(xmlFile.FullName, settings))
			{
				doc = new XPathDocument(reader);
			}
			XPathNavigator navi = doc.CreateNavigator();
			navi.MoveToRoot();
			// Returns the document root node, from which absolute paths such as '/none:Root' are
			// evaluated.
			return navi.SelectSingleNode("/");
		}

		public XmlNamespaceManager GetXmlNamespaceManagerFromNavigator(XPathNavigator navi)
		{
			XmlNamespaceManager manager = new XmlNamespaceManager(navi.NameTable);
			manager.AddNamespace("none", "");
			return manager;
		}

		public List<string> GetAttributeList(string xpath)
		{
			XPathNavigator navi = GetElementFromFile();
			return GetAttributeList(navi, xpath);
		}

		public List<string> GetAttributeList(XPathNavigator element, string xpath)
		{
			List<string> resultList = new List<string>();
			XmlNamespaceManager manager = GetXmlNamespaceManagerFromNavigator(element);
			XPathNodeIterator iterator = element.Select(xpath, manager);
			while (iterator.MoveNext())
			{
				resultList.Add(iterator.Current.Value);
			}
			return resultList;
		}

		public string GetFirstAttribute(string xpath)
		{
			XPathNavigator navi = GetElementFromFile();
			return GetFirstAttribute(navi, xpath);
		}

		public string GetFirstAttribute(XPathNavigator element, string xpath)
		{
			// Returns the string value of the first match, or null when nothing matches.
			XPathNodeIterator iterator = element.Select(xpath, GetXmlNamespaceManagerFromNavigator(element));
			while (iterator.MoveNext())
			{
				return iterator.Current.Value;
			}
			return null;
		}

		public int GetFirstAttributeAsInteger(XPathNavigator element, string xpath)
		{
			// A missing attribute yields null, which Convert.ToInt32 turns into 0; non-numeric
			// text throws FormatException.
			return Convert.ToInt32(GetFirstAttribute(element, xpath));
		}
		
		public XPathNodeIterator GetElementList(string xpath)
		{
			return GetElementList(GetElementFromFile(), xpath);
		}

		public XPathNodeIterator GetElementList(XPathNavigator element, string xpath)
		{
			return element.Select(xpath, GetXmlNamespaceManagerFromNavigator(element));
		}

		public XPathNavigator GetFirstElement(string xpath)
		{
			XPathNavigator navi = GetElementFromFile();
			return GetFirstElement(navi, xpath);
		}

		public XPathNavigator GetFirstElement(XPathNavigator element, string xpath)
		{
			// Returns the navigator positioned on the first match, or null if there is none.
			XPathNodeIterator iterator = element.Select(xpath, GetXmlNamespaceManagerFromNavigator(element));
			while (iterator.MoveNext())
			{
				return iterator.Current;
			}
			return null;
		}

	}
}
