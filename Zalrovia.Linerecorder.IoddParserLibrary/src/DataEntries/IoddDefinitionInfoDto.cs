/*
 * Describes one IODD definition: its vendor, directory and file name, spec and file version,
 * release date, family, the devices it covers and its localized files. isBetterThan ranks two
 * definitions, and clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    /// <summary>
    /// IODD Definition informations
    /// </summary>
    public class IoddDefinitionInfoDto
    {
        public string vendorId {get; set;}
        
        public string vendorName { get; set; }
        
        public string IoddDirectory {get; set;}
        
        public string IoddFileName {get; set;}

        public Version IoddVersion {get;set;}

        public Version FileVersion { get; set; }

        public string DeviceFamilyName { get; set; }
        
        public DateTime IoddReleaseDate {get; set;}

        public List<IoddDeviceShortInfoDto> DeviceShortInfoList { get; set; }

        public List<string> localizedFilesList { get; set; }


        /// <summary>
        /// Chains to the parameterless constructor first, so both lists exist before the scalar
        /// fields are set.
        /// </summary>
        public IoddDefinitionInfoDto(string pIoddDirectory, string pIoddFileName, Version pIoddVersion, DateTime pIoddReleaseDate, string pVendorId, string pVendorName, Version pFileVersion, string pDeviceFamilyName)
            : this ()
        {
            this.vendorId = pVendorId;
            this.vendorName = pVendorName;

            this.IoddDirectory = pIoddDirectory;
            this.IoddFileName = pIoddFileName;
            this.IoddVersion = pIoddVersion;
            this.IoddReleaseDate = pIoddReleaseDate;
            this.FileVersion = pFileVersion;
            this.DeviceFamilyName = pDeviceFamilyName;
        }

        public IoddDefinitionInfoDto ()
        {
            DeviceShortInfoList = new List<IoddDeviceShortInfoDto> ();
            localizedFilesList = new List<string> ();
        }

        /// <summary>
        /// compares two objects of this class, depending on spec.version and fileversion
        /// </summary>
        /// <param name="definitionCompare">object to compare</param>
        /// <returns>returns true, if this definition is better than definitionCompare</returns>
        public bool isBetterThan ( IoddDefinitionInfoDto definitionCompare )
        {
            // The ranking is delegated to IoddImportPreview.isBetterThan using only the spec
            // version and file version of both sides; the release date and vendor play no part.
            return IoddImportPreview.isBetterThan ( this.IoddVersion, this.FileVersion, definitionCompare.IoddVersion, definitionCompare.FileVersion );
        }

        /// <summary>
        /// For shallow cloning of this object
        /// </summary>
        /// <returns></returns>
        public IoddDefinitionInfoDto clone ()
        {
            // The copy shares DeviceShortInfoList and localizedFilesList with the original; the
            // Version objects are immutable, so sharing them has no effect.
            return (IoddDefinitionInfoDto)this.MemberwiseClone ();
        }
    }
}
