/*
 * Supplies folder names and online source addresses for IODD updating; each address is read from
 * its environment variable once, when the class is first used, and may be reassigned later.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate
{
    public static class Constants
    {
        #region "IoddUpdater structure variables"

        public const string DIRECTORY_PATH_TEMP_IODD_UPDATE = "zennetraIoddTemp";
        public const string DIRECTORY_PATH_PRIVATE_IODD_UPDATE = "zennetraIoddUpdate";
        #endregion

        #region "online sources (settable, e.g. from the environment, to point them at another server)"

        /// <summary>
        /// The default applies only when the variable is unset, since ?? tests null, so a set but
        /// empty value still replaces it.
        /// </summary>
        public static string IoddFinderUrl { get; set; } = Environment.GetEnvironmentVariable("IODDFINDER_URL") ?? "https://ioddfinder.io-link.com";
        public static string VendorIdTableUrl { get; set; } = Environment.GetEnvironmentVariable("IODD_VENDOR_TABLE_URL") ?? "https://www.io-link.com/share/Downloads/Vendor_ID_Table.xml";
        public static string IoddUpdateIndexFileUrl { get; set; } = Environment.GetEnvironmentVariable("IODD_UPDATE_INDEX_URL") ?? "https://updates.example/downcont.nsf/files/update_IODDs_LRS4/$file/update_IODDs_LRS4.xml";
        #endregion
    }
}
