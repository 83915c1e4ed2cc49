using System.Collections.Generic;
using zennetra.Suite.Libraries.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Interfaces
{
    public interface IServiceIoddFiles
    {
        void SetIoddFolder(string path);
        void InitIodd(string xmlContent);
        void InitIodd(byte[] xmlContentByteArray);
        List<DeviceCatalogEntryViewModel> GetDeviceCatalog(string locale);
        List<IoddParserFileCacheEntry> GetIoddFilesInstalled(string locale);
        List<IoddDefinitionUpdateDto> GetIoddFinderUpdateFile(string[] vendorList, IoddFinderMode mode);
        List<IoddDefinitionUpdateDto> InstallIoddFilesWithFinder(List<IoddDefinitionUpdateDto> selectedIoddDefinitionUpdates);
        List<IoddVendorInfo> GetIoddVendorList();
        List<IoddDefinitionInfoDto> GetFullIoddFinderIndex();
        void RemoveIoddFromCatalog(List<IoddDeviceInfoDto> ioddDeviceList);
        List<IoddDefinitionUpdateDto> ImportUserIodd(string fileName, byte[] fileContent, bool force);
        ICollection<IoddDefinitionUpdateDto> GetZennetraServerUpdateFile();
        bool IsIoddInstalled(string vendorId, string deviceId);
        string GetIODDFileBase64(string vendorId, string deviceId);
    }
}
