using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using zennetra.Suite.Libraries.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore
{
    /// <summary>
    /// The device catalogue (one entry per product variant of the installed IODDs), built per locale when asked
    /// for and dropped whenever the installed IODDs change.
    /// </summary>
    internal class DeviceCatalogManager
    {
        private readonly IoddFilesManager mFilesManager;
        private readonly ILogger mLogger;
        private readonly Dictionary<string, List<DeviceCatalogEntryViewModel>> mCatalogByLocale = new Dictionary<string, List<DeviceCatalogEntryViewModel>>();

        public DeviceCatalogManager(IoddFilesManager filesManager, ILogger logger)
        {
            mFilesManager = filesManager;
            mLogger = logger;
        }

        public void createDeviceCatalogFromFiles()
        {
            Clear();
        }

        public void UpdateIoddInCatalog(IoddParserFileCacheEntry entry)
        {
            Clear();
        }

        public void UpdateDeviceCatalog(List<IoddDefinitionInfoDto> definitions)
        {
            Clear();
        }

        public void RemoveIoddFromCatalog(IoddDeviceInfoDto device)
        {
            Clear();
        }

        public List<DeviceCatalogEntryViewModel> GetDeviceCatalog(string locale)
        {
            if (IoddServiceFactory.GetConfiguration().DisableDeviceCatalog)
            {
                return new List<DeviceCatalogEntryViewModel>();
            }

            string key = locale ?? "";
            lock (mCatalogByLocale)
            {
                if (!mCatalogByLocale.TryGetValue(key, out List<DeviceCatalogEntryViewModel> catalog))
                {
                    catalog = new List<DeviceCatalogEntryViewModel>();
                    foreach (IoddParserFileCacheEntry entry in mFilesManager.GetIoddFilesInstalled(locale))
                    {
                        try
                        {
                            catalog.AddRange(DeviceCatalogEntryViewModel.CreateCatalogEntryViewModels(entry, locale));
                        }
                        catch (System.Exception e)
                        {
                            mLogger.LogError(e, "ERROR @DeviceCatalogManager: no catalogue entry for " + entry.VendorId + "/" + entry.DeviceId);
                        }
                    }
                    mCatalogByLocale[key] = catalog;
                }
                return new List<DeviceCatalogEntryViewModel>(catalog);
            }
        }

        private void Clear()
        {
            lock (mCatalogByLocale)
            {
                mCatalogByLocale.Clear();
            }
        }
    }
}
