/*
 * Holds the file name, device family, release date, sensor list and two version numbers of one
 * IODD file and ranks it against another preview, a definition record or a cache entry. Each
 * public comparison pulls the two versions from both sides and hands them to static helpers that
 * use the System.Version comparison operators. The ranking looks at the spec version first and
 * consults the file version only when the spec versions tie.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System;
using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore{
	internal class IoddImportPreview{
		public string Filename {get;set;}
		public string DescriptionType {get; set;}
		public List<IoddDeviceInfoDto> SensorInfos { get; set; }
		public DateTime? ReleaseDate {get;set;}
		public Version IoddSpecVersion {get;set;}
		public Version FileVersion {get;set;}
		public string DeviceFamily {get; set;}
		public IoddImportPreview(string filename, List<IoddDeviceInfoDto> sensorInfos, Version ioddSpecVersion, Version fileVersion, DateTime? releaseDate, string deviceFamily){
			this.Filename = filename;
			this.DeviceFamily = deviceFamily;
			this.ReleaseDate = releaseDate;
			// An empty list is swapped for a one-element list holding a default IoddDeviceInfoDto,
			// so SensorInfos is never empty after this constructor. A null list throws here on
			// Count.
			if (sensorInfos.Count > 0){
				this.SensorInfos = sensorInfos;
			}else{
				this.SensorInfos = new List<IoddDeviceInfoDto>();
				this.SensorInfos.Add(new IoddDeviceInfoDto());
			}
			this.IoddSpecVersion = ioddSpecVersion;
			this.FileVersion = fileVersion;
		}
		/// <summary>
		/// Sets only the two versions and leaves every other property unset, which is enough for
		/// the comparison methods.
		/// </summary>
		public IoddImportPreview(Version ioddSpecVersion, Version fileVersion){
			this.IoddSpecVersion = ioddSpecVersion;
			this.FileVersion = fileVersion;
		}

		// ### Version detection methods of IODD-Files ### //
		public bool isIoddSpecVersionHigherThan(IoddImportPreview preview2){
			return isIoddSpecVersionHigherThan(this.IoddSpecVersion, preview2.IoddSpecVersion);
		}
		public bool isIoddSpecVersionHigherThan(IoddDefinitionInfoDto preview2){
			return isIoddSpecVersionHigherThan(this.IoddSpecVersion, preview2.IoddVersion);
		}

		private static bool isIoddSpecVersionHigherThan(Version ioddSpec1, Version ioddSpec2){
			return (ioddSpec1 > ioddSpec2);
		}
		public bool isIoddSpecVersionLowerThan(IoddImportPreview preview2){
			return isIoddSpecVersionLowerThan(this.IoddSpecVersion, preview2.IoddSpecVersion);
		}
		private static bool isIoddSpecVersionLowerThan(Version ioddSpec1, Version ioddSpec2){
			return (ioddSpec1 < ioddSpec2);
		}
		private bool isFileVersionHigherThan(IoddImportPreview preview2){
			return isFileVersionHigherThan(this.FileVersion, preview2.FileVersion);
		}
		private static bool isFileVersionHigherThan(Version fileVersion1, Version fileVersion2){
			return (fileVersion1 > fileVersion2);
		}
		private static bool isFileVersionEqual(Version fileVersion1, Version fileVersion2){
			// Version overloads ==, so two distinct instances with the same components count as
			// equal.
			return (fileVersion1 == fileVersion2);
		}
		
		public bool isBetterThan(IoddImportPreview preview2){
			return isBetterThan(this.IoddSpecVersion, this.FileVersion, preview2.IoddSpecVersion, preview2.FileVersion);
		}
		public bool isBetterThan(IoddDefinitionInfoDto compareFile){
			return isBetterThan(this.IoddSpecVersion, this.FileVersion, compareFile.IoddVersion, compareFile.FileVersion);
		}
		/// <summary>
		/// Takes both versions from the cache entry's IoddMainFile.
		/// </summary>
		public bool isBetterThan(IoddParserFileCacheEntry preview2){
			return isBetterThan(this.IoddSpecVersion, this.FileVersion, preview2.IoddMainFile.SpecVersion, preview2.IoddMainFile.FileVersion);
		}
		/// <summary>
		/// Example: spec 1.1 against 1.0 returns true whatever the file versions are. Spec 1.1
		/// against 1.1 with file 2.0 against 2.0 falls through and returns false, so a full tie
		/// never counts as better.
		/// </summary>
		public static bool isBetterThan(Version ioddSpecVersion1, Version fileVersion1, Version ioddSpecVersion2, Version fileVersion2){ // True: Version1 is better | False: version2 is better

			if (isIoddSpecVersionHigherThan(ioddSpecVersion1, ioddSpecVersion2)){
				return true;
			}
			if (isIoddSpecVersionLowerThan(ioddSpecVersion1, ioddSpecVersion2)){
				return false;
			}
			// They are Equal
			return isFileVersionHigherThan(fileVersion1, fileVersion2);
		}
		
		public bool isEqualFileVersion(IoddImportPreview compareFile){
			return isFileVersionEqual(this.FileVersion, compareFile.FileVersion);
		}
		public bool isEqualFileVersion(IoddDefinitionInfoDto compareFile){
			return isFileVersionEqual(this.FileVersion, compareFile.FileVersion);
		}
	}
}
