/*
 * Exposes IODD file management by forwarding nearly every call to the shared IoddFilesManager
 * singleton. A folder set through SetIoddFolder therefore applies to every later call here and in
 * the other services that use the same manager. The exception is the full finder index, which is
 * fetched through a new online update helper on each call.
 */
using System.Collections.Generic;
using zennetra.Suite.Libraries.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper;
using System.Text;

namespace Zalrovia.Linerecorder.IoddParserLibrary
{
    internal class ServiceIoddFiles : IServiceIoddFiles
    {

        public void SetIoddFolder(string path)
        {
            IoddFilesManager.GetInstance().IoddDirectory = path;
        }

        /// <summary>
        /// The XML text is encoded as UTF-8 and installed under the fixed name temp.xml with force
        /// set, and the update result is discarded. ImportUserIodd follows the same path but keeps
        /// the caller's file name and force flag and returns the result.
        /// </summary>
        public void InitIodd(string xmlContent)
        {
            IoddFilesManager.GetInstance().SetIoddFilesByUpdate("temp.xml", Encoding.UTF8.GetBytes(xmlContent), force: true);
        }

        public void InitIodd(byte[] xmlContentByteArray)
        {
            IoddFilesManager.GetInstance().SetIoddFilesByUpdate("temp.xml", xmlContentByteArray, force: true);
        }

        public List<DeviceCatalogEntryViewModel> GetDeviceCatalog(string locale)
        {
            return IoddFilesManager.GetInstance().GetDeviceCatalog(locale);
        }

        public List<IoddParserFileCacheEntry> GetIoddFilesInstalled(string locale)
        {
            return IoddFilesManager.GetInstance().GetIoddFilesInstalled(locale);
        }

        public List<IoddDefinitionUpdateDto> GetIoddFinderUpdateFile(string[] vendorList, IoddFinderMode mode)
        {
            return IoddFilesManager.GetInstance().GetIoddFinderUpdateFile(vendorList, mode);
        }

        public List<IoddDefinitionUpdateDto> InstallIoddFilesWithFinder(List<IoddDefinitionUpdateDto> selectedIoddDefinitionUpdates)
        {
            return IoddFilesManager.GetInstance().InstallIoddFilesWithFinder(selectedIoddDefinitionUpdates);
        }

        public List<IoddVendorInfo> GetIoddVendorList()
        {
            return IoddFilesManager.GetInstance().GetIoddVendorList();
        }

        /// <summary>
        /// A new helper is built on each call. Its logger comes from IoddServiceFactory, which
        /// discards output unless a logger factory was assigned there.
        /// </summary>
        public List<IoddDefinitionInfoDto> GetFullIoddFinderIndex()
        {
            var updateHelper = new IoddOnlineUpdateHelper(IoddServiceFactory.GetLogger<IoddOnlineUpdateHelper>());

            return updateHelper.GetFullIoddFinderIoddList();
        }


        public void RemoveIoddFromCatalog(List<IoddDeviceInfoDto> ioddDeviceList)
        {
            IoddFilesManager.GetInstance().RemoveIoddFromCatalog(ioddDeviceList);
        }

        public List<IoddDefinitionUpdateDto> ImportUserIodd(string fileName, byte[] fileContent, bool force)
        {
            return IoddFilesManager.GetInstance().SetIoddFilesByUpdate(fileName, fileContent, force);
        }

        public ICollection<IoddDefinitionUpdateDto> GetZennetraServerUpdateFile()
        {
            return IoddFilesManager.GetInstance().GetZennetraServerUpdateFile();
        }

        public bool IsIoddInstalled(string vendorId, string deviceId)
        {
            return IoddFilesManager.GetInstance().IsIoddInstalled(vendorId, deviceId);
        }

        public string GetIODDFileBase64(string vendorId, string deviceId)
        {
            return IoddFilesManager.GetInstance().GetIODDFileBase64(vendorId, deviceId);
        }
    }
}
