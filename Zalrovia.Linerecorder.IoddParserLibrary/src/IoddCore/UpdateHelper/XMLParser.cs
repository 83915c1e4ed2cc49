/*
 * Extracts manufacturer ids and names from an XML document whose root holds Manufacturer elements.
 * The path overload of getVendorList loads the file and passes the root to the element-based scan,
 * while getVendorIDList repeats the scan and keeps only the ids.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper
{
    public class XMLParser
    {
        public List<IoddVendorInfo> getVendorList(string xmlPath)
        {
           
            var elem = XElement.Parse(XDocument.Load(xmlPath).ToString());
      
            return getVendorList(elem);
        }

        public List<IoddVendorInfo> getVendorList(XElement element)
        {
            List<IoddVendorInfo> vendorlist = new List<IoddVendorInfo>();
            // Only direct children of the root are scanned, and names are matched by local name,
            // so any XML namespace is ignored.
            foreach (XElement xel in element.Elements())
            {
                if (xel.Name.LocalName == "Manufacturer")
                {
                    IoddVendorInfo idvi = new IoddVendorInfo();
                    // The id is the element's first attribute, whatever that attribute is called.
                    idvi.vendorID = xel.FirstAttribute.Value;
                    // The name is the value of the first element inside the first child node, so
                    // both must exist or a null reference is hit.
                    var xnode = (xel.Nodes().First() as XContainer).FirstNode as XElement;

                    idvi.vendorName = xnode.Value;
                    vendorlist.Add(idvi);
                }
            }
            return vendorlist;
        }

        public List<string> getVendorIDList(string xmlPath)
        {
            var doc = XDocument.Load(xmlPath);
            var elem = XElement.Parse(doc.ToString());
            List<string> lst = new List<string>();
            foreach (XElement xel in elem.Elements())
            {
                if (xel.Name.LocalName == "Manufacturer")
                {
                    lst.Add(xel.FirstAttribute.Value);
                }
            }
            return lst;
        }

        
    }

}
