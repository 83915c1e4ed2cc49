using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    /// <summary>
    /// this class is for Device Catalogue DTO and it contains all devices (IO-Link and EthernetIP) that we have IODDs for
    /// </summary>
    public class DeviceCatalogEntryDto : IComparable<DeviceCatalogEntryDto>
    {
        public string EntryTitle { get; set; }

        /// <summary>
        /// contains explicit subsubentries
        /// </summary>
        public List<DeviceCatalogEntryDto> subEntries { get; set; }

        /// <summary>
        /// contains IODD devices for a product key
        /// <br>- key is a product idenifier which is unknown</br>
        /// <br>- key is a product group/family key</br>
        /// <br>- is a product category</br>
        /// </summary>
        public List<IoddDeviceShortInfoDto> deviceEntries { get; set; }        // iodd device addressed by e.g. product group which contains this iodddevice.. it contains also other iodd devices for the same product -->


        public DeviceCatalogEntryDto()
        {
            subEntries = new List<DeviceCatalogEntryDto>();
            deviceEntries = new List<IoddDeviceShortInfoDto>();

        }

        /// <summary>
        /// update the entry
        /// </summary>
        /// <param name="pData">must have the same entry title</param>
        public bool replace(DeviceCatalogEntryDto pData)
        {
            if (!this.EntryTitle.Equals(pData.EntryTitle)) { return false; }
            
            if (this.subEntries != null && pData.subEntries != null) {
                foreach (DeviceCatalogEntryDto sE in pData.subEntries) {
                    bool found = false;
                    foreach (DeviceCatalogEntryDto sE1 in this.subEntries) {
                        if (sE1.EntryTitle.Equals(sE.EntryTitle)) {
                            sE1.replace(sE);
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        this.subEntries.Add(sE);
                    }
                }
            }

            if (this.deviceEntries != null && pData.deviceEntries != null) {

                for (int ij = 0; ij < pData.deviceEntries.Count(); ij++) {
                    IoddDeviceShortInfoDto di1 = pData.deviceEntries[ij];
                    for (int ji = 0; ji < deviceEntries.Count(); ji++) {
                        IoddDeviceShortInfoDto di2 = deviceEntries[ji];
                        if (di1.equalsVendorIdAndDeviceId(di2)) {
                            deviceEntries.Remove(di2);
                            ij = 0;
                            break;
                        }
                    }
                }
                deviceEntries.AddRange(pData.deviceEntries);
            }
            return true; 
        }


        public DeviceCatalogEntryDto clone() {
            return (DeviceCatalogEntryDto) MemberwiseClone();
        }

        /// <summary>
        /// search in the tree for a ioddentry and return it, null if there is no ioddentry in the tree
        /// </summary>
        /// <returns></returns>
        public IoddDeviceShortInfoDto GetFirstIoddDeviceinTree() {
            if (deviceEntries != null && deviceEntries.Count > 0) {
                return deviceEntries[0];
            }
            else {

                IoddDeviceShortInfoDto ret = null;
                foreach (DeviceCatalogEntryDto subEntry in subEntries) {
                    ret = subEntry.GetFirstIoddDeviceinTree();
                    if (ret != null) {
                        return ret;
                    }
                }
                return ret;
            }
        }

        public void Sort()
        {
            if (subEntries != null && subEntries.Count > 0) {
                //alle ebenen sortieren
                subEntries.Sort();

                foreach (DeviceCatalogEntryDto subEntry in subEntries) {
                    subEntry.Sort();
                }
            }
            if (deviceEntries != null && deviceEntries.Count > 0) {
                deviceEntries.Sort();
            }
        }

        ///<inheritdoc/>
        public int CompareTo(DeviceCatalogEntryDto obj){
            return EntryTitle.CompareTo(obj.EntryTitle);
        }
    }
}
