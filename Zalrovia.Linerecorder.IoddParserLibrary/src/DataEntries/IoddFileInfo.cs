/*
 * Holds an IODD file's spec version, file version and release date. The FileInfo is excluded from
 * Json.NET serialization, so it is null after deserializing.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {
    public class IoddFileInfo {

        public Version SpecVersion { get; set; }

        public Version FileVersion { get; set; }

        public DateTime ReleaseDate { get; set; }

        [JsonIgnore]
        public FileInfo FileInfo { get; set; }
    }
}
