/*
 * Keeps a record of successful IODD downloads as a JSON list stored in application properties
 * under the key "IoddSuccessfulDownloadInfo". It answers whether a vendor/device was downloaded
 * before and whether its file is still on disk. Every query re-reads and deserializes the stored
 * list through GetIoddSuccessfulDownloadInfos. CheckAndAddIoddSuccessfulDownloadInfo writes the
 * whole list back after each change. Entries are found by vendor and device id, and IO-Link
 * revision and upload date are compared where an exact version matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;

namespace DrateMex.Classes
{
    internal static class IoddSuccessfulDownloadHelper
    {
        /// <summary>
        /// Checks the and add iodd successful download information.
        /// </summary>
        /// <param name="ioddSuccessfulDownloadInfo">The iodd successful download information.</param>
        /// <returns></returns>
        internal static async Task<bool> CheckAndAddIoddSuccessfulDownloadInfo(IoddSuccessfulDownloadInfo ioddSuccessfulDownloadInfo)
        {
            try
            {
                List<IoddSuccessfulDownloadInfo> ioddSuccessfulDownloadInfos = GetIoddSuccessfulDownloadInfos();
                // An entry with the same vendor, device and IO-Link revision counts as already
                // downloaded, so a new revision of a known device is appended as a separate entry.
                // Example: with stored (5, 10, "1.0"), incoming (5, 10, "1.1") adds a second
                // entry, while incoming (5, 10, "1.0") goes to the update branch.
                if (ioddSuccessfulDownloadInfo != null && !CheckWhetherIoddIsSuccessfullyDownloadedEarlier(ioddSuccessfulDownloadInfo))
                {
                    if (ioddSuccessfulDownloadInfos == null)
                    {
                        ioddSuccessfulDownloadInfos = new List<IoddSuccessfulDownloadInfo>();
                    }
                    ioddSuccessfulDownloadInfos.Add(ioddSuccessfulDownloadInfo);
                    // The whole list is serialized and written back, and the method returns
                    // whatever the property store returns.
                    return await ExtensionMethodHelper.AddValueToApplicationProperties("IoddSuccessfulDownloadInfo", JsonConvert.SerializeObject(ioddSuccessfulDownloadInfos));
                }
                else if (ioddSuccessfulDownloadInfos != null)
                {
                    // Reached when the entry already exists or the argument is null. Every entry
                    // with the same vendor and device is refreshed whatever its revision, so
                    // older-revision entries also take the new file name, revision and dates. With
                    // a null argument the comparison throws as soon as the list has an entry, and
                    // the catch returns false.
                    foreach (var item in ioddSuccessfulDownloadInfos)
                    {
                        if (item.DeviceId == ioddSuccessfulDownloadInfo.DeviceId && item.VendorId == ioddSuccessfulDownloadInfo.VendorId)
                        {
                            item.DownloadDate = ioddSuccessfulDownloadInfo.DownloadDate;
                            item.FileName = ioddSuccessfulDownloadInfo.FileName;
                            item.IoLinkRevision = ioddSuccessfulDownloadInfo.IoLinkRevision;
                            item.UploadDate = ioddSuccessfulDownloadInfo.UploadDate;
                        }
                    }
                    return await ExtensionMethodHelper.AddValueToApplicationProperties("IoddSuccessfulDownloadInfo", JsonConvert.SerializeObject(ioddSuccessfulDownloadInfos));
                }
            }
            catch (Exception ex)
            {
                var errorMsg = ex.Message;
            }
            // Reached after any exception.
            return false;
        }

        /// <summary>
        /// Gets the iodd successful download infos.
        /// </summary>
        /// <returns></returns>
        internal static List<IoddSuccessfulDownloadInfo> GetIoddSuccessfulDownloadInfos()
        {
            List<IoddSuccessfulDownloadInfo> ioddSuccessfulDownloadInfos = null;
            try
            {
                string jsonData = ExtensionMethodHelper.GetValueFromApplicationProperties<string>("IoddSuccessfulDownloadInfo");
                if (!string.IsNullOrWhiteSpace(jsonData))
                {
                    ioddSuccessfulDownloadInfos = ExtensionMethodHelper.DeserializeRequestedJson<List<IoddSuccessfulDownloadInfo>>(jsonData);
                }
            }
            catch (Exception ex)
            {
                var errorMsg = ex.Message;
            }
            // Never returns null: a missing, blank or unparsable property yields an empty list, so
            // callers can query the result directly.
            return ioddSuccessfulDownloadInfos ?? new List<IoddSuccessfulDownloadInfo>();
        }

        /// <summary>
        /// Checks the whether iodd is successfully downloaded earlier.
        /// </summary>
        /// <param name="ioddSuccessfulDownloadInfo">The iodd successful download information.</param>
        /// <returns></returns>
        internal static bool CheckWhetherIoddIsSuccessfullyDownloadedEarlier(IoddSuccessfulDownloadInfo ioddSuccessfulDownloadInfo)
        {
            try
            {
                // Matches on vendor, device and revision only, ignoring upload date and file name;
                // a null argument gives false without reading the store.
                return ioddSuccessfulDownloadInfo != null && GetIoddSuccessfulDownloadInfos().Any(x => x.VendorId == ioddSuccessfulDownloadInfo.VendorId && x.DeviceId == ioddSuccessfulDownloadInfo.DeviceId && x.IoLinkRevision == ioddSuccessfulDownloadInfo.IoLinkRevision);
            }
            catch (Exception ex)
            {
                var errorMsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Checks whether iodd is successfully downloaded earlier and exists in device.
        /// </summary>
        /// <param name="ioddSuccessfulDownloadInfo">The iodd successful download information.</param>
        /// <returns></returns>
        internal static bool CheckWhetherIoddIsSuccessfullyDownloadedEarlierAndExistsInDevice(IoddSuccessfulDownloadInfo ioddSuccessfulDownloadInfo)
        {
            try
            {
                if (ioddSuccessfulDownloadInfo != null)
                {
                    // Takes the first stored entry for this vendor and device, so when several
                    // revisions are stored, only the earliest-added one is compared below.
                    var iodd = GetIoddInfoByVendorAndDeviceId(GetIoddSuccessfulDownloadInfos(), ioddSuccessfulDownloadInfo.VendorId, ioddSuccessfulDownloadInfo.DeviceId);
                    if (iodd != null && !string.IsNullOrWhiteSpace(iodd.FileName))
                    {
                        // The path joins the per-device IODD folder with the file name from the
                        // stored entry, not the argument's; the result is true only if revision
                        // and upload date match and the file exists.
                        string filePath = Path.Combine(Util.GetIODDFolderPath(ioddSuccessfulDownloadInfo.VendorId.ToString(), ioddSuccessfulDownloadInfo.DeviceId.ToString(), false), iodd.FileName);
                        return iodd.DeviceId == ioddSuccessfulDownloadInfo.DeviceId &&
                            iodd.IoLinkRevision == ioddSuccessfulDownloadInfo.IoLinkRevision &&
                            iodd.UploadDate == ioddSuccessfulDownloadInfo.UploadDate &&
                            App.DirectoryService.CheckIfFileExists(filePath);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                var errorMsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Checks the iodd is present in that folder which is downloaded and marked earlier.
        /// </summary>
        /// <param name="ioddSuccessfulDownloadInfo">The iodd successful download information.</param>
        /// <returns></returns>
        internal static bool CheckIfIODDFilePresent(IoddSuccessfulDownloadInfo ioddSuccessfulDownloadInfo)
        {
            // Uses the argument's own FileName and has no try/catch, so a null argument or a
            // failure while building the path reaches the caller.
            string filePath = Path.Combine(Util.GetIODDFolderPath(ioddSuccessfulDownloadInfo.VendorId.ToString(), ioddSuccessfulDownloadInfo.DeviceId.ToString(), false), ioddSuccessfulDownloadInfo.FileName);
            return App.DirectoryService.CheckIfFileExists(filePath);
        }

        /// <summary>
        /// Checks the checkBoxChecked if true is stored in localdata.
        /// </summary>
        internal static bool CheckIfcheckBoxChecked()
        {
            var checkboxStatus = ExtensionMethodHelper.GetValueFromApplicationProperties<string>("CheckBoxKey");
            // Convert.ToBoolean gives false for a missing (null) value, parses "True"/"false"
            // case-insensitively, and throws FormatException for any other text.
            return Convert.ToBoolean(checkboxStatus);
        }

        /// <summary>
        /// Gets the iodd information by vendor and device identifier.
        /// </summary>
        /// <param name="inputList">The input list.</param>
        /// <param name="vendorId">The vendor identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns></returns>
        internal static IoddSuccessfulDownloadInfo GetIoddInfoByVendorAndDeviceId(this List<IoddSuccessfulDownloadInfo> inputList, int vendorId, int deviceId)
        {
            try
            {
                if (inputList != null)
                {
                    // Extension method that returns the first match on vendor and device, or null
                    // for a null list, no match or an exception.
                    return inputList.FirstOrDefault(x => x.VendorId == vendorId && x.DeviceId == deviceId);
                }
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, false, nameof(GetIoddInfoByVendorAndDeviceId));
            }
            return null;
        }
    }
}
