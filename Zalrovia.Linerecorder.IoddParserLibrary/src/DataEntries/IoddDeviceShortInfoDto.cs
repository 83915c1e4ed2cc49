/*
 * Holds a short device entry without variables and process data. GetDeviceCatalogEntryTitle builds
 * a display title, and the static overload joins titles with ", ". CompareTo orders entries by
 * that title, so sorting a list sorts by displayed title.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {

    /// <summary>
    /// Kurzinformation des Gerätes ohne Variablen und Prozessdateninformationen.
    /// </summary>
    public class IoddDeviceShortInfoDto : IComparable<IoddDeviceShortInfoDto> {

        public string VendorId { get; set; }
        
        public string DeviceId { get; set; }
        
        public string ProductId { get; set; }
        
        public string ProductName { get; set; }

        public string DeviceSymbol { get; set; }

        public IoddDeviceShortInfoDto (string vendor, string device, string product, string deviceSymbol, string productName) {
            this.VendorId = vendor;
            this.DeviceId = device;
            this.ProductId = product;
            this.DeviceSymbol = deviceSymbol;
            this.ProductName = productName;
        }

        /// <summary>
        /// ProductName stays null, so the title falls back to ProductId or DeviceId.
        /// </summary>
        public IoddDeviceShortInfoDto ( string vendor, string device, string product, string deviceSymbol ) {
            this.VendorId = vendor;
            this.DeviceId = device;
            this.ProductId = product;
            this.DeviceSymbol = deviceSymbol;
        }

        public IoddDeviceShortInfoDto () {}

        /// <summary>
        /// Compare another device by VendorId and DeviceId
        /// </summary>
        /// <param name="anotherDevice"></param>
        /// <returns></returns>
        public bool equalsVendorIdAndDeviceId ( IoddDeviceShortInfoDto anotherDevice )
        {
            // Compares ordinally and case-sensitively; this instance's ids must be non-null.
            if (this.VendorId.Equals ( anotherDevice.VendorId ) && this.DeviceId.Equals ( anotherDevice.DeviceId ))
            {
                return true;
            }
            return false;
        }


        public string GetDeviceCatalogEntryTitle()
        {
            string productId = this.ProductId;
            
            // A name that differs from the id gives "Name (Id)", and an equal one gives just the
            // name. For example, "Sensor" with "X1" gives "Sensor (X1)".
            if (!string.IsNullOrEmpty(this.ProductName))
            { 
                if (!this.ProductName.Equals(this.ProductId))
                {
                    return this.ProductName + " (" + this.ProductId + ")";
                }
                else
                {
                    return this.ProductName;
                }
            }

            // Without a name or ProductId, the DeviceId is shown in brackets, so DeviceId "7"
            // gives "[7]".
            if (string.IsNullOrEmpty(productId))
            {
                productId = "[" + this.DeviceId + "]";
            }
            return productId;
        }

        public static string GetDeviceCatalogEntryTitle(List<IoddDeviceShortInfoDto> list)
        {
            StringBuilder text = new StringBuilder();
            foreach (IoddDeviceShortInfoDto item in list)
            {
                text.Append(item.GetDeviceCatalogEntryTitle());
                // The separator is skipped by reference comparison with the last element; an empty
                // list gives an empty string.
                if (item != list[list.Count - 1])
                {
                    text.Append(", ");
                }
            }

            return text.ToString();
        }

        public int CompareTo(IoddDeviceShortInfoDto other)
        {    
            // String.CompareTo compares using the current culture, so the sort order can change
            // with culture settings.
            return this.GetDeviceCatalogEntryTitle().CompareTo(other.GetDeviceCatalogEntryTitle());
        }
    }
}
