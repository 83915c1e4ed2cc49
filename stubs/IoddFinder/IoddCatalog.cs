// Stand-in for IODDfinder: the IODD files of one folder, as the service lists them. Every answer is
// read from the files themselves (vendor and device ids, IO-Link revision, version, release date,
// product variants and their names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IoddFinder
{
    public class IoddEntry
    {
        public int IoddId;
        public string FilePath;
        public int VendorId;
        public string VendorName;
        public int DeviceId;
        public string IoLinkRev;
        public string VersionString;
        public DateTime ReleaseDate;
        public List<(string ProductId, string ProductName)> Products = new List<(string, string)>();

        public Version Version => Version.Parse(VersionString.TrimStart('V', 'v'));
    }

    public static class IoddCatalog
    {
        // All IODDs (*.xml with an IODevice root) under the folder, numbered in path order.
        public static List<IoddEntry> Read(string folder)
        {
            var entries = new List<IoddEntry>();
            foreach (string file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                XElement root = XDocument.Load(file).Root;
                XNamespace ns = root.Name.Namespace;
                XElement identity = root.Descendants(ns + "DeviceIdentity").FirstOrDefault();
                if (root.Name.LocalName != "IODevice" || identity == null)
                {
                    continue;
                }
                XElement info = root.Element(ns + "DocumentInfo");
                var entry = new IoddEntry
                {
                    IoddId = entries.Count + 1,
                    FilePath = file,
                    VendorId = (int)identity.Attribute("vendorId"),
                    VendorName = (string)identity.Attribute("vendorName"),
                    DeviceId = (int)identity.Attribute("deviceId"),
                    IoLinkRev = (string)root.Element(ns + "ProfileHeader")?.Element(ns + "ProfileRevision"),
                    VersionString = (string)info.Attribute("version"),
                    ReleaseDate = (DateTime)info.Attribute("releaseDate"),
                };
                var texts = root.Descendants(ns + "PrimaryLanguage").Elements(ns + "Text")
                    .GroupBy(t => (string)t.Attribute("id")).ToDictionary(g => g.Key, g => (string)g.First().Attribute("value"));
                foreach (XElement variant in identity.Descendants(ns + "DeviceVariant"))
                {
                    string textId = (string)(variant.Element(ns + "Name") ?? variant.Element(ns + "ProductName"))?.Attribute("textId");
                    string productId = (string)variant.Attribute("productId");
                    entry.Products.Add((productId, textId != null && texts.TryGetValue(textId, out string name) ? name : productId));
                }
                entries.Add(entry);
            }
            return entries;
        }

        // The newest IODD of one device for one IO-Link revision, or null.
        public static IoddEntry Find(string folder, int vendorId, int deviceId, string ioLinkRev)
        {
            return Read(folder)
                .Where(e => e.VendorId == vendorId && e.DeviceId == deviceId && e.IoLinkRev == ioLinkRev)
                .OrderByDescending(e => e.Version).ThenByDescending(e => e.ReleaseDate)
                .FirstOrDefault();
        }

        // The files that go into an IODD's archive: the IODD and the pictures it names, where they lie beside it.
        public static List<string> ArchiveFiles(IoddEntry entry)
        {
            XElement root = XDocument.Load(entry.FilePath).Root;
            string dir = Path.GetDirectoryName(entry.FilePath);
            var files = new List<string> { entry.FilePath };
            files.AddRange(root.Descendants().Attributes()
                .Where(a => a.Name.LocalName == "deviceSymbol" || a.Name.LocalName == "deviceIcon" || (a.Name.LocalName == "name" && a.Parent.Name.LocalName == "VendorLogo"))
                .Select(a => Path.Combine(dir, Path.GetFileName(a.Value)))
                .Where(File.Exists).Distinct());
            return files;
        }
    }
}
