/*
 * Reads finder service JSON pages from disk with Newtonsoft.Json into RootObject and returns the
 * device list, the page count or the element total. Each call reads and deserializes the whole
 * file again, so the calls share no state. Only getTotalElements catches failures; the other two
 * let file and JSON errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using Newtonsoft.Json;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper;
using Microsoft.Extensions.Logging;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper
{
    internal class IoddFinderJsonParser
    {
        private ILogger<IoddFinderJsonParser> _logger;
        internal IoddFinderJsonParser() {
            // The logger comes from IoddServiceFactory and is used only by getTotalElements.
            _logger = IoddServiceFactory.GetLogger<IoddFinderJsonParser>();
        }

        public static List<Content> DeviceListJSON = new List<Content>();

        public List<Content> readJson(String JOSNFilefullPath)
        {
            String myJsonString = File.ReadAllText(JOSNFilefullPath);
            var myJObject = JsonConvert.DeserializeObject<RootObject>(myJsonString);
            // A missing content property deserializes to null, which is returned as is.
            return myJObject.content;
        }

        public int getPages(string JOSNFilefullPath)
        {
            string myJsonString = File.ReadAllText(JOSNFilefullPath);
            RootObject myJObject = JsonConvert.DeserializeObject<RootObject>(myJsonString);

            // A missing totalPages property leaves the default 0.
            return myJObject.totalPages;
        }

        public int getTotalElements(String JSONFilefullPath) {
            try {
                String myJsonString = File.ReadAllText(JSONFilefullPath);
                var myJObject = JsonConvert.DeserializeObject<RootObject>(myJsonString);
                return myJObject.totalElements;
            }
            catch (Exception err) {
                _logger.LogError(err, "IoddFinderJsonParser getTotalElements failed");
                return 0;
            }
        }
    }

    /// <summary>
    /// One device entry of a result page; property names follow the JSON keys, and uploadDate is
    /// typed object so any JSON value is accepted.
    /// </summary>
    public class Content
    {
        public bool hasMoreVersions { get; set; }
        public int deviceId { get; set; }
        public string ioLinkRev { get; set; }
        public string versionString { get; set; }
        public int ioddId { get; set; }
        public string productId { get; set; }
        public int productVariantId { get; set; }
        public string productName { get; set; }
        public string vendorName { get; set; }
        public object uploadDate { get; set; }
        public int vendorId { get; set; }
        public string ioddStatus { get; set; }
        public string indicationOfSource { get; set; }
    }
    public class Sort
    {
        public string direction { get; set; }
        public string property { get; set; }
        public bool ignoreCase { get; set; }
        public string nullHandling { get; set; }
        public bool ascending { get; set; }
    }

    /// <summary>
    /// Paging envelope: content holds the entries, and the counters describe this page and the
    /// whole result.
    /// </summary>
    public class RootObject
    {
        public List<Content> content { get; set; }
        public bool last { get; set; }
        public int totalPages { get; set; }
        public int totalElements { get; set; }
        public List<Sort> sort { get; set; }
        public bool first { get; set; }
        public int numberOfElements { get; set; }
        public int size { get; set; }
        public int number { get; set; }
    }


}
