/*
 * Maps vendor IDs to vendor names, built once from an XML vendor list stored as a string resource
 * and parsed by XMLParser. Callers get the single shared instance through Instance() and look
 * names up by ID.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper;
using Zalrovia.Linerecorder.IoddParserLibrary.Properties;

namespace Zalrovia.Linerecorder.Backend.PlugInIodd.Vendors
{
    internal class VendorList
    {
        private static VendorList INSTANCE;

        private Dictionary<string, string> vendorIdNameDictionary;

        public static VendorList Instance()
        {
            // The object is created on the first call and reused afterwards, so the resource is
            // parsed only once.
            if (INSTANCE == null)
            {
                INSTANCE = new VendorList();
            }

            return INSTANCE;
        }

        private VendorList()
        {
            CreateDictionary(ReadVendorListFromXmlFile());
        }

        private List<IoddVendorInfo> ReadVendorListFromXmlFile()
        {
            XElement tempXElement = XElement.Parse(XDocument.Load(new StringReader(Resources.vendorList)).ToString());
            XMLParser parser = new XMLParser();
            return parser.getVendorList(tempXElement);
        }

        private void CreateDictionary(List<IoddVendorInfo> vendorList)
        {
            vendorIdNameDictionary = new Dictionary<string, string>();
            foreach (IoddVendorInfo vendor in vendorList)
            {
                // Add throws on a repeated vendorID, so a duplicate entry in the resource makes
                // construction fail.
                vendorIdNameDictionary.Add(vendor.vendorID, vendor.vendorName);
            }
        }

        public string GetVendorNameByVendorId(string vendorId)
        {
            string tempName;
            // For an unknown ID, TryGetValue leaves tempName null, so the method returns null
            // instead of throwing.
            vendorIdNameDictionary.TryGetValue(vendorId, out tempName);
            return tempName;
        }
    }
}
