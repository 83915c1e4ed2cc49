/*
 * Downloads the update catalog index from the configured URL into a temp folder and turns it into
 * a flat list of import previews. The XML is walked as ProductGroup, then Family, Zip, IODD and
 * DeviceVariant. Each IODD element becomes one preview holding its zip URL, its family name and
 * one device entry per variant. Vendor id and name are read once from the catalog's Vendor element
 * and copied into every device entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Microsoft.Extensions.Logging;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper
{
	class ZennetraServerIoddUpdateHelper : UpdateHelperBase
	{
		private static string IODD_UPDATE_INDEXFILE_URL => Constants.IoddUpdateIndexFileUrl;

		public ZennetraServerIoddUpdateHelper(ILogger logger) : base(logger)
		{
		}

		internal List<IoddImportPreview> DownloadZennetraServerUpdateCatalog(DirectoryInfo tempDirInfo)
		{
			// The local file is named after the last URL segment, e.g. a URL ending in
			// '/index.xml' gives index.xml inside tempDirInfo.
			string[] splitUrl = IODD_UPDATE_INDEXFILE_URL.Split('/');
			string filename = Path.Combine(tempDirInfo.FullName, splitUrl[splitUrl.Length - 1]);

			FileInfo updateFile = DownloadFile(IODD_UPDATE_INDEXFILE_URL, filename, true, null);
			List<IoddImportPreview> updateList = new List<IoddImportPreview>();
			// Parsing errors are logged and the previews read so far are returned. Examples are a
			// missing attribute whose null value is then dereferenced, or a version Version.Parse
			// rejects.
			try
			{
				GenericXmlParser parser = new GenericXmlParser(updateFile);
				XPathNavigator vendorInfoElement = parser.GetFirstElement("/none:IoddUpdateCatalogIndex/none:Vendor");
				string vendorId = parser.GetFirstAttribute(vendorInfoElement, "@vendorId");
				string vendorName = parser.GetFirstAttribute(vendorInfoElement, "@name");

				XPathNavigator documentInfoElement = parser.GetFirstElement("/none:IoddUpdateCatalogIndex/none:DocumentInfo");
				string releaseDate = parser.GetFirstAttribute(documentInfoElement, "@releaseDate");
				string version = parser.GetFirstAttribute(documentInfoElement, "@version");
				XPathNodeIterator productGroupIterator = parser.GetElementList("/none:IoddUpdateCatalogIndex/none:ProductGroup");
				while (productGroupIterator.MoveNext())
				{
					XPathNavigator productGroupInfoElement = productGroupIterator.Current;
					string productGroupText = parser.GetFirstAttribute(productGroupInfoElement, "@textId");
					XPathNodeIterator familyIterator = parser.GetElementList(productGroupInfoElement, "none:Family");
					while (familyIterator.MoveNext())
					{
						XPathNavigator familyInfoElement = familyIterator.Current;
						string familyName = parser.GetFirstAttribute(familyInfoElement, "@name");
						XPathNodeIterator zipIterator = parser.GetElementList(familyInfoElement, "none:Zip");
						while (zipIterator.MoveNext())
						{
							XPathNavigator zipInfoElement = zipIterator.Current;
							string url = parser.GetFirstAttribute(zipInfoElement, "@url");
							XPathNodeIterator ioddIterator = parser.GetElementList(zipInfoElement, "none:IODD");
							while (ioddIterator.MoveNext())
							{
								XPathNavigator ioddInfoElement = ioddIterator.Current;
								// 'V1.1' is lowercased and its 'v' replaced by a space, giving '
								// 1.1' before parsing.
								string ioddVersion = parser.GetFirstAttribute(ioddInfoElement, "@version").ToLower().Replace('v', ' ');
								string productId = parser.GetFirstAttribute(ioddInfoElement, "@deviceId");

								// The first version comes from '@iolSpec' and the second is the
								// IODD version, both cleaned the same way.
								IoddImportPreview iop = new IoddImportPreview(Version.Parse(parser.GetFirstAttribute(ioddInfoElement, "@iolSpec").ToLower().Replace('v', ' ')), Version.Parse(ioddVersion));
								// '$' is percent-encoded as '%24' in the stored download URL.
								iop.Filename = url.Replace("$", "%24");
								iop.DeviceFamily = familyName;
								iop.SensorInfos = new List<IoddDeviceInfoDto>();
								XPathNodeIterator deviceVariantIterator = parser.GetElementList(ioddInfoElement, "none:DeviceVariant");
								while (deviceVariantIterator.MoveNext())
								{
									XPathNavigator deviceVariantInfoElement = deviceVariantIterator.Current;
									string productIdInfo = parser.GetFirstAttribute(deviceVariantInfoElement, "@productId");
									// Each variant pairs the catalog vendor id and the IODD
									// element's deviceId with the variant's own productId.
									IoddDeviceInfoDto ioddInfo = new IoddDeviceInfoDto(vendorId, productId, productIdInfo);
									ioddInfo.DeviceFamily = familyName;
									ioddInfo.VendorName = vendorName;
									iop.SensorInfos.Add(ioddInfo);
								}
								updateList.Add(iop);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_logger.LogError(e, "IoddOnlineUpdateHelper_ParsingUpdateIndex");
			}
			return updateList;
		}
	}
}
