/*
 * Imports IODD device description files. Uploaded bytes are classified as a zip archive, a primary
 * XML definition or a secondary file (language XML, .png picture, .ico icon), and secondary files
 * are copied next to the installed IODD that references them. Other methods copy update sets
 * between directory trees. getIoddFileVersions parses each primary XML through the IODD cache and
 * gathers its language files by name prefix, and extractOnlyNewerIodds uses it to keep one IODD
 * per vendor and first device id. ImportIoddFileForPreview writes uploads into a random temp
 * folder and deletes that folder whether it succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;
using Microsoft.Extensions.Logging;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper
{
	internal class FileImportHelper
	{
		/// <summary>
		/// Each call makes a new folder with a random name under the system temp path; the caller
		/// owns it and must delete it, as ImportIoddFileForPreview does in its finally block.
		/// </summary>
		public static DirectoryInfo getTemporaryIoddFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
		}

		/// <summary>
		/// True for a language XML (as judged by IoddParser), a .png or an .ico; the extension
		/// checks ignore case and read no file content.
		/// </summary>
		public static bool isSecondaryValidIoddFile(FileInfo file)
		{
			if (IoddParser.isValidLocalizationFile(file))
			{
				return true;
			}
			if (isDevicePicture(file))
			{
				return true;
			}
			if (isDeviceIcon(file))
			{
				return true;
			}

			return false;
		}

		public static bool isDevicePicture(FileInfo file)
		{
			return (file.Name.ToLower(CultureInfo.InvariantCulture).EndsWith(".png"));
		}

		public static bool isDeviceIcon(FileInfo file)
		{
			return (file.Name.ToLower(CultureInfo.InvariantCulture).EndsWith(".ico"));
		}

		public static List<IoddDefinitionInfoDto> getIoddFileVersions(FileInfo[] allSensorFiles)
		{
			// Uses the same array both as the definitions to parse and as the pool of language
			// files, with the default culture's two-letter code as locale.
			return getIoddFileVersions(allSensorFiles, allSensorFiles, ServiceIoddParameters.getDefaultCulture().TwoLetterISOLanguageName);
		}

		// "allSensorFiles" provides the list of localized files for the devices
		public static List<IoddDefinitionInfoDto> getIoddFileVersions(FileInfo[] ioddDefinitionFiles, FileInfo[] allSensorFiles, string locale)
		{
			ILogger logger = IoddServiceFactory.GetLogger<FileImportHelper>();

			List<IoddDefinitionInfoDto> resultList = new List<IoddDefinitionInfoDto>();
			foreach (FileInfo ioddDefinitionFile in ioddDefinitionFiles)
			{
				string fileNameLowercase = ioddDefinitionFile.Name.ToLower(CultureInfo.InvariantCulture);
				// Skips non-XML files, files the parser rejects, names shorter than 7 characters
				// and language files: in 'sensor-de.xml' the seventh character from the end is
				// '-', so only primary definitions pass.
				if (!fileNameLowercase.EndsWith(".xml") || !isPrimaryValidIoddFile(ioddDefinitionFile) || fileNameLowercase.Length < 7 || fileNameLowercase[fileNameLowercase.Length - 7] == '-')
				{
					continue;
				}
				// A definition the cache can't parse comes back as null and is logged and left
				// out, so one bad file doesn't fail the whole scan.
				IoddDeviceInterface sensor = IoddCacheProvider.getInstance().getIoddDevice(ioddDefinitionFile);
				if (sensor == null)
				{
					logger.LogWarning("ioddDefinitionFile= " + ioddDefinitionFile + " can't be serialized in getIoddFileVersion.");
					continue;
				}
				string vendorId = sensor.getVendorId();
				string vendorName = sensor.getVendorName();
				_ = sensor.getDeviceId();
				Version ioddVersion = sensor.getIoddVersion();
				Version fileVersion = sensor.getFileVersion();
				string deviceFamily = sensor.getDeviceFamilyLocalized(locale);
				List<IoddDeviceShortInfoDto> shortInfolist = sensor.getDevicesShortInfoWithProductName(locale);
				// A missing release date is replaced with the current time.
				IoddDefinitionInfoDto sensorInfo = new IoddDefinitionInfoDto(ioddDefinitionFile.DirectoryName, ioddDefinitionFile.Name, ioddVersion, sensor.getReleaseDateAsDate() ?? DateTime.Now, vendorId, vendorName, fileVersion, deviceFamily)
				{
					DeviceShortInfoList = shortInfolist,
					localizedFilesList = new List<string>(),
				};

				// adding the localized files - all localized XML files which belong to the current device
				string baseFilename = ioddDefinitionFile.Name.ToLower(CultureInfo.InvariantCulture).Substring(0, ioddDefinitionFile.Name.Length - 4);   // remove the ".xml"
				// Example: base 'sensor' collects 'sensor-de.xml' and 'sensor-fr.xml' but not
				// 'sensor.xml' itself; the prefix test also accepts any longer name starting with
				// 'sensor', and directories are ignored, so same-named files from several folders
				// are all added.
				foreach (FileInfo aSensorFile in allSensorFiles)
				{
					if (aSensorFile.Name.ToLower(CultureInfo.InvariantCulture).EndsWith(".xml"))
					{
						string aFileBasename = aSensorFile.Name.ToLower(CultureInfo.InvariantCulture).Substring(0, aSensorFile.Name.Length - 4);   // remove the ".xml"

						if (aFileBasename.StartsWith(baseFilename) && !aFileBasename.Equals(baseFilename))
						{
							sensorInfo.localizedFilesList.Add(aSensorFile.Name);
						}
					}
				}

				resultList.Add(sensorInfo);
			}
			return resultList;
		}

		public static ImportIoddResultEnum ImportIoddFileForPreview(string pFileName, byte[] fileBinary)
		{
			DirectoryInfo tempIoddFolder = getTemporaryIoddFolder();

			try
			{
				//Create file
				string tempFileName = Path.GetFileName(pFileName);
				string tempFileAbsolutePath = Path.Combine(tempIoddFolder.FullName, tempFileName);
				FileInfo newIoddFile = new FileInfo(tempFileAbsolutePath);

				bool isZipFile;
				bool isSecondaryFile;

				// The bytes must be on disk before classification, because the zip check reads the
				// file header from the file.
				using (BinaryWriter binaryWriter = new BinaryWriter(File.Open(tempFileAbsolutePath, FileMode.Create)))
				{
					binaryWriter.Write(fileBinary);
					binaryWriter.Flush();
				}
				isZipFile = FileImportHelper.isZipFile(newIoddFile);
				isSecondaryFile = FileImportHelper.isSecondaryValidIoddFile(newIoddFile);

				// A file that is neither a zip, a valid primary definition nor a secondary file is
				// rejected.
				if (!isZipFile && !FileImportHelper.isPrimaryValidIoddFile(newIoddFile) && !isSecondaryFile)
				{
					newIoddFile.IsReadOnly = false;
					throw new ZennetraDefaultException(BackendErrorCode.IoddFileInvalid);
				}
				else
				{
					if (isSecondaryFile)
					{
						// A secondary file is only accepted when an installed IODD owns it, and is
						// then copied straight into the IODD directory, overwriting any file of
						// the same name.
						var basicIoddFolder = IoddFilesManager.GetInstance().GetIoddDirectory();
						string destinationFilename = Path.Combine(basicIoddFolder.FullName, newIoddFile.Name);
						FileInfo basicIoddFile = new FileInfo(destinationFilename);

						HashSet<FileInfo> basicIoddFileSet = new HashSet<FileInfo>();
						foreach (FileInfo file in IoddFilesManager.GetInstance().GetIoddDictionaryValueList())
						{
							basicIoddFileSet.Add(file);
						}

						// Process secondary LANGUAGE file
						if (IoddParser.isValidLocalizationFile(newIoddFile))
						{
							// The language file name maps to its primary, e.g. 'sensor-de.xml' to
							// 'sensor.xml', which is compared case-sensitively with the installed
							// file names.
							string primaryFilenameMatch = getFilenamePrimaryIoddForLanguageFile(newIoddFile.Name);
							foreach (FileInfo basicFileInfo in basicIoddFileSet)
							{
								if (basicFileInfo.Name.Equals(primaryFilenameMatch))
								{
									newIoddFile.CopyTo(basicIoddFile.FullName, true);
									return ImportIoddResultEnum.IMMEDIATE_IMPORT_SEONDARY_FILE_OK;
								}
							}
							return ImportIoddResultEnum.IMMEDIATE_IMPORT_SEONDARY_FILE_MISSING_PRIMARY_PARENT;
						}
						else if (isDevicePicture(newIoddFile) || isDeviceIcon(basicIoddFile))
						{
							// Each installed IODD is parsed in turn; the image is accepted if any
							// device symbol or device icon name in it equals the uploaded file
							// name exactly.
							foreach (FileInfo basicFileInfo in basicIoddFileSet)
							{
								// get potential image references
								List<IoddDeviceShortInfoDto> shortInfoDto = IoddParser.getDevicesShortInfo(basicFileInfo);
								List<string> iconList = IoddParser.getDeviceIcons(basicFileInfo);

								foreach (IoddDeviceShortInfoDto infoentry in shortInfoDto)
								{
									if (infoentry.DeviceSymbol.Equals(newIoddFile.Name))
									{
										//Found suitable IODD, so overwrite it
										newIoddFile.CopyTo(basicIoddFile.FullName, true);
										return ImportIoddResultEnum.IMMEDIATE_IMPORT_SEONDARY_FILE_OK;
									}
								}
								foreach (string iconName in iconList)
								{
									if (iconName.Equals(newIoddFile.Name))
									{
										// Found suitable IODD, so overwrite it
										newIoddFile.CopyTo(basicIoddFile.FullName, true);
										return ImportIoddResultEnum.IMMEDIATE_IMPORT_SEONDARY_FILE_OK;
									}
								}
							}
							return ImportIoddResultEnum.IMMEDIATE_IMPORT_SEONDARY_FILE_MISSING_PRIMARY_PARENT;
						}
						else
						{
							throw new ZennetraDefaultException(BackendErrorCode.IoddFileInvalid);
						}
					}
					else if (isZipFile)
					{
						// The archive is extracted into the temp folder and only checked for at
						// least one valid primary definition; nothing is copied out, so the folder
						// deletion in finally discards it.
						List<String> extractedIodds = CompressionHelper.decompressZipFile(newIoddFile.FullName, tempIoddFolder.FullName);
						bool hasFoundIodd = false;
						foreach (String extractedIoddName in extractedIodds)
						{
							if (FileImportHelper.isPrimaryValidIoddFile(new FileInfo(extractedIoddName)))
							{
								hasFoundIodd = true;
								break;
							}
						}

						if (!hasFoundIodd)
						{
							throw new ZennetraDefaultException(BackendErrorCode.IoddFileInvalid);
						}
					}
				}
				// Returned for a valid primary XML and for an archive holding one; neither is
				// installed by this method.
				return ImportIoddResultEnum.PRIMARY_FILE_OK;
			}
			catch (Exception ex)
			{
				// Every failure, including the IoddFileInvalid exceptions thrown above, is
				// rewrapped as IoddFileInvalid carrying the inner message.
				throw new ZennetraDefaultException(BackendErrorCode.IoddFileInvalid, ex.Message);
			}
			finally
			{
				// Runs after every return and throw. Read-only flags are cleared first because a
				// recursive delete can fail on read-only files.
				RemoveReadOnlyAttributeForAllFilesInDirectory(tempIoddFolder);
				tempIoddFolder.Delete(true);
			}
		}

		public static void CopyUpdateIoddFilesFromDirectory(DirectoryInfo pSourceDirectory, DirectoryInfo pTargetDirectory, IoddDefinitionInfoDto update, bool cleanSource = false)
		{
			// The pattern strips the 4-character '.xml' from IoddFileName, so 'sensor.xml' yields
			// 'sensor*.xml'. That matches the primary plus its language files in all subfolders.
			FileInfo[] definitionFileNameList = pSourceDirectory.GetFiles(update.IoddFileName.Substring(0, update.IoddFileName.Length - 4) + "*.xml", SearchOption.AllDirectories);
			// Every .png in the tree is copied, not only the pictures this IODD references.
			FileInfo[] imageList = pSourceDirectory.GetFiles("*.png", SearchOption.AllDirectories);

			foreach (FileInfo file in definitionFileNameList)
			{
				// Only handle PRIMARY and SECONDARY IODD files here
				if (FileImportHelper.isPrimaryValidIoddFile(file) || IoddParser.isValidLocalizationFile(file))
				{
					copyIoddFile(file, pSourceDirectory, pTargetDirectory);
					// With cleanSource a file is deleted from the source only after its copy
					// succeeded, since copyIoddFile rethrows on failure and ends the loop.
					if (cleanSource)
					{
						file.Delete();
					}
				}
			}
			foreach (FileInfo file in imageList)
			{
				copyIoddFile(file, pSourceDirectory, pTargetDirectory);
				if (cleanSource)
				{
					file.Delete();
				}
			}
        }

		private static void copyIoddFile(FileInfo file, DirectoryInfo baseSourceDirectory, DirectoryInfo pTargetDirectory)
		{
			// Relative folder made by removing the source root from the file's folder: source
			// '/tmp/u' and a file in '/tmp/u/img' give '/img', which is appended to the target
			// root so the tree layout is kept.
			string subfolder = file.DirectoryName.Replace(baseSourceDirectory.FullName, "");

			//Copy folder structure step by step. Linux is case-sensitive!
			DirectoryInfo targetFolder = new DirectoryInfo(Path.Combine(new String[]{ pTargetDirectory.FullName + subfolder }));
			if (!targetFolder.Exists)
			{
				targetFolder.Create();
			}

			try
			{
				file.CopyTo(Path.Combine(targetFolder.FullName, file.Name), true);

			}
			catch (Exception e)
			{
				// Logs the target path and rethrows, so the caller skips the source deletion for
				// this file.
				IoddServiceFactory.GetLogger<FileImportHelper>().LogError(e, "FileImportHelper could not copy/overwrite file: " + Path.Combine(targetFolder.FullName, file.Name));
				throw;
            }
        }

		private static void RemoveReadOnlyAttributeForAllFilesInDirectory(DirectoryInfo dir)
		{
			foreach (FileInfo fi in dir.GetFiles("*.*", SearchOption.AllDirectories))
			{
				fi.IsReadOnly = false;
			}
		}

		private static bool isZipFile(FileInfo file)
		{
			// Reference: ECMA-376-2.pdf, 4.3.6.1 General
			// 	A streaming byte format is used in which byte locations are
			// 	identified by unsigned 4 byte offsets. The “end” of the data spans
			// 	is indicated by an empty data span (whose signature value is 0x0605).
			// ... the Local File Header (whose signature value is 0x0403) and
			// ... the Central Directory File Header (whose signature value is 0x0201).

			byte[] fileSignatureHeaderZip = new byte[] { 0x50, 0x4B, 0x03, 0x04 };
			byte[] fileSignatureHeaderZip64 = new byte[] { 0x50, 0x4B, 0x01, 0x02 };
			// A .zip extension is accepted without reading; any other file is judged by its first
			// four bytes against the two signatures above, and a file shorter than four bytes
			// leaves the rest of the buffer zero.
			if (!file.Name.ToLower(CultureInfo.InvariantCulture).EndsWith(".zip"))
			{
				byte[] fileSignature = new byte[4];
				using (var filestream = file.OpenRead())
				{
					filestream.Read(fileSignature, 0, 4);
					return fileSignature.SequenceEqual(fileSignatureHeaderZip) || fileSignature.SequenceEqual(fileSignatureHeaderZip64);
				}
			}
			else
			{
				return true;
			}
		}

		public static bool isPrimaryValidIoddFile(FileInfo file)
		{
			return IoddParser.isValidIoddDefinitionFile(file);
		}

		public static string getFilenamePrimaryIoddForLanguageFile(string filenameIoddLanguageFile)
		{
			// IODDs for languages have the following file name <basename>-<language-iso-code-two-letter>.xml
			// So get the basename by removing the 2 letter code plus the separator ('-') from the end

			string[] stringSeparators = new string[] { "-" };
			// Example: 'sensor-IODD1.1-de.xml' splits into 'sensor', 'IODD1.1', 'de.xml'; all
			// parts but the last are rejoined with '-' and the trailing '-' dropped, giving
			// 'sensor-IODD1.1.xml'. The name must contain a '-', or basename stays empty and
			// Substring throws ArgumentOutOfRangeException.
			string[] split = filenameIoddLanguageFile.Split(stringSeparators, StringSplitOptions.None);

			string basename = "";
			for (int i = 0; i < split.Length - 1; i++)
			{
				basename = basename + split[i] + "-";
			}
			basename = basename.Substring(0, basename.Length - 1);
			return basename + ".xml";
		}

		public static bool IsFileRequested(IoddDefinitionInfoDto updateFile, List<IoddDefinitionUpdateDto> requestedFileList)
		{
			bool serverSaysMyFileIsNewest = false;
			bool theDeviceIsInRequestedList = false;

			// Both flags restart as false for each requested entry. The method returns true at the
			// first entry whose FileVersion equals the update's and which, for some device of the
			// update, lists its device id and vendor id, possibly on different requested devices;
			// an empty requested list gives false.
			foreach (IoddDefinitionUpdateDto requestedFile in requestedFileList)
			{
				// check if the fileversion is correct
				Version requestedVersion = requestedFile.UpdateIodd.FileVersion;
				serverSaysMyFileIsNewest = false;
				theDeviceIsInRequestedList = false;
				// == on Version compares values, and two nulls count as equal.
				if (updateFile.FileVersion == requestedVersion)
				{
					serverSaysMyFileIsNewest = true;
				}
				// check if the product id´s are correct
				foreach (IoddDeviceShortInfoDto updateInfoDto in updateFile.DeviceShortInfoList)
				{
					bool oneDeviceIdEqual = false;
					bool vendorIdEqual = false;
					foreach (IoddDeviceShortInfoDto requestedInfoDto in requestedFile.UpdateIodd.DeviceShortInfoList)
					{
						if (requestedInfoDto.DeviceId == updateInfoDto.DeviceId)
						{
							oneDeviceIdEqual = true;
						}
						if (requestedInfoDto.VendorId == updateInfoDto.VendorId)
						{
							vendorIdEqual = true;
						}
					}
					if (oneDeviceIdEqual && vendorIdEqual)
					{
						theDeviceIsInRequestedList = true;
					}
				}
				if (serverSaysMyFileIsNewest && theDeviceIsInRequestedList)
				{
					return true;
				}
			}

			if (serverSaysMyFileIsNewest && theDeviceIsInRequestedList)
			{
				return true;
			}
			return false;
		}

		public static bool isUsedIconInAnotherIodd(string pIoddFile, string pImageFile, List<IoddFileInfoDto> pIoddFileList, DirectoryInfo directory)
		{
			// Entries the cache can't parse are skipped; a match only counts in an IODD whose file
			// name differs from pIoddFile, so an image used only by pIoddFile gives false.
			foreach (IoddFileInfoDto ioddFile in pIoddFileList)
			{
				FileInfo file = new FileInfo(Path.Combine(directory.FullName, ioddFile.IoddFileName));
				IoddDeviceInterface sensorDevice = IoddCacheProvider.getInstance().getIoddDevice(file);
				if (sensorDevice != null)
				{
					List<string> imageList = sensorDevice.getDeviceIcons();
					foreach (string aSensorImage in imageList)
					{
						if (aSensorImage.Equals(pImageFile) && !sensorDevice.getFileName().Equals(pIoddFile))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public static bool isUsedProductImageInAnotherIodd(string pIoddFile, string pImageFile, List<IoddFileInfoDto> pIoddFileList, DirectoryInfo directory)
		{
			foreach (IoddFileInfoDto ioddFile in pIoddFileList)
			{
				FileInfo file = new FileInfo(Path.Combine(directory.FullName, ioddFile.IoddFileName));
				IoddDeviceInterface sensorDevice = IoddCacheProvider.getInstance().getIoddDevice(file);
				if (sensorDevice != null)
				{
					// Same rule as isUsedIconInAnotherIodd, checked against the picture name of
					// each product id instead of the icon list.
					for (int i = 0; i < sensorDevice.getProductIds().Count; i++)
					{
						if (sensorDevice.getPictureName(sensorDevice.getProductIds()[i]).Equals(pImageFile) && !sensorDevice.getFileName().Equals(pIoddFile))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// returns a List with IoddDefinitionInfoDto containing the newest IODD for every device
		/// </summary>
		/// <param name="dir">the directory where the IODDs are</param>
		/// <returns>List with IoddDefinitionInfoDto containing the newest IODD for every device</returns>
		public static List<IoddDefinitionInfoDto> extractOnlyNewerIodds(DirectoryInfo dir)
		{
			// Scans every file in the tree through getIoddFileVersions, so language files and
			// non-XML files are already filtered out.
			List<IoddDefinitionInfoDto> unfilteredFileList = FileImportHelper.getIoddFileVersions(dir.GetFiles("*", SearchOption.AllDirectories));
			List<IoddDefinitionInfoDto> returnList = new List<IoddDefinitionInfoDto>();
			List<string> alreadyChecked = new List<string>();

			foreach (IoddDefinitionInfoDto file in unfilteredFileList)
			{
				if (file.DeviceShortInfoList.Count > 0)
				{
					// Groups by vendor id plus the id of the first device only; further devices of
					// an IODD don't affect grouping.
					string vendorAndDevId = (file.vendorId + ";" + file.DeviceShortInfoList[0].DeviceId);
					IoddDefinitionInfoDto newerIodd = file;
					if (!alreadyChecked.Contains(vendorAndDevId))
					{
						// Scans the whole list for entries of the same vendor and device and keeps
						// whichever isBetterThan prefers; recording the key makes later members of
						// the group skip, giving one entry per group.
						foreach (IoddDefinitionInfoDto compareFile in unfilteredFileList)
						{
							if (compareFile.DeviceShortInfoList.Count > 0 && newerIodd.DeviceShortInfoList[0].equalsVendorIdAndDeviceId(compareFile.DeviceShortInfoList[0]) && compareFile.isBetterThan(newerIodd))
							{
								newerIodd = compareFile;
							}
						}

						alreadyChecked.Add(vendorAndDevId);
						returnList.Add(newerIodd);
					}
				}
				else
				{
					// IODDs without any device are passed through unfiltered.
					returnList.Add(file);
				}
			}
			return returnList;
		}

		public static void ExtractImportedFileToTargetFolder(string fileName, byte[] fileBytes, DirectoryInfo tempDir)
		{
			string tempFileAbsolutePath = Path.Combine(tempDir.FullName, Path.GetFileName(fileName));

			// Writes the upload into tempDir, which the caller supplies and owns.
			var fileStreamIn = System.IO.File.Open(tempFileAbsolutePath, FileMode.Create);
			using (BinaryWriter binaryWriter = new BinaryWriter(fileStreamIn))
			{
				binaryWriter.Write(fileBytes);
				binaryWriter.Flush();
			}

			fileStreamIn.Dispose();

			// is it a zip?
			if (FileImportHelper.isZipFile(new FileInfo(tempFileAbsolutePath)))
			{
				// extractZipFiles receives tempDir as both source and target, and the archive
				// itself is deleted afterwards so only its contents remain; a non-zip file stays
				// as written.
				CompressionHelper.extractZipFiles(tempDir, tempDir);
				File.Delete(tempFileAbsolutePath);
			}
		}
	}
}
