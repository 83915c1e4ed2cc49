/*
 * Answers descriptive questions about a device, such as family, picture, versions, vendor, product
 * name, capabilities, error texts and translations. Each answer comes from reading values off the
 * IODD parser that IoddFilesManager provides for the device's ids. Where a locale string is given,
 * ServiceIoddParameters.generateCultureInfo turns it into a culture before the lookup. Several
 * methods pass null for the product id or give no culture, so those find the IODD by vendor and
 * device id alone. GetAllDeviceInformation gathers in one lookup what the single getters fetch
 * separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;

namespace Zalrovia.Linerecorder.IoddParserLibrary
{
    internal class ServiceIoddInfo : IServiceIoddInfo
    {
        private LibraryOptions options;

        public void UpdateOptions(LibraryOptions options)
        {
            this.options = options;
        }

        public string GetDeviceFamily(string vendorId, string deviceId, string locale)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale))
                .getDeviceFamilyLocalized();
        }

        /// <summary>
        /// Looked up without a culture. The picture name from the IODD is resolved to a file in the
        /// IODD directory; null is returned when no such file is found, otherwise the whole file is
        /// read and Base64-encoded.
        /// </summary>
        public string GetDevicePictureBase64(string vendorId, string deviceId, string productId)
        {
            string pictureName = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId).getPictureName();

            FileInfo pictureFile = IoddFilesManager.GetInstance().GetFileByNameFromIoddDirectory(pictureName);

            if (pictureFile != null)
            {
                return Convert.ToBase64String(File.ReadAllBytes(pictureFile.FullName));
            }
            return null;
        }

        public Version GetIoddFileVersion(string vendorId, string deviceId)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId)
                .getFileVersion();
        }

        public Version GetIoddSpecVersion(string vendorId, string deviceId)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId)
                .getIoddVersion();
        }

        public string GetVendorUrl(string vendorId, string deviceId, string locale)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale))
                .GetVendorUrl();
        }

        public string GetDeviceDescription(string vendorId, string deviceId, string productId, string locale)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale))
                .getDescriptionLocalized();
        }

        public string GetVendorName(string vendorId, string deviceId)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId)
                .getVendorName();
        }

        /// <summary>
        /// A null product id selects the IODD's general localized product name; any other value
        /// selects the name of that specific product.
        /// </summary>
        public string GetProductName(string vendorId, string deviceId, string productId, string locale)
        {
            var ioddParser = IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale));


            if (productId == null)
            {
                return ioddParser.getProductNameLocalized();
            }
            else
            {
                return ioddParser.GetProductNameLocalizedForProductId(productId);
            }
        }

        /// <summary>
        /// Tags are added in the fixed order block-parametrization, data-storage, blob, followed by
        /// the parser's additional device ids, so one list mixes capability tags and ids. For
        /// example, a device that supports only data storage and lists one additional id X yields
        /// [data-storage, X].
        /// </summary>
        public List<string> GetDeviceCapabilities(string vendorId, string deviceId, string productId)
        {
            List<string> capList = new List<string>();

            IoddParser ioddParser = IoddFilesManager
                                        .GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId);

            if (ioddParser.isSupportingBlockParameterization())
            {
                capList.Add("block-parametrization");
            }
            if (ioddParser.isSupportingDataStorage())
            {
                capList.Add("data-storage");
            }
            if (ioddParser.IsSupportingBlob())
            {
                capList.Add("blob");
            }

            foreach (string id in ioddParser.getAdditionalDeviceIds())
            {
                capList.Add(id);
            }

            return capList;
        }

        /// <summary>
        /// The single getters for versions and vendor name pass no product id or culture, and
        /// GetDeviceFamily passes no product id. This method passes both the product id and the
        /// culture to one lookup, so every field is read from the parser selected for that product
        /// and locale.
        /// </summary>
        public IoddDeviceServiceInformation GetAllDeviceInformation(string vendorId, string deviceId, string productId, string locale)
        {
            var ioddParser = IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale));

            return new IoddDeviceServiceInformation()
            {
                DeviceFamily = ioddParser.getDeviceFamilyLocalized(),
                IoddFileVersion = ioddParser.getFileVersion(),
                IoddSpecVersion = ioddParser.getIoddVersion(),
                VendorUrl = ioddParser.GetVendorUrl(),
                DeviceDescription = ioddParser.getDescriptionLocalized(),
                VendorName = ioddParser.getVendorName(),
                ProductName = productId != null ? ioddParser.GetProductNameLocalizedForProductId(productId) : ioddParser.getProductNameLocalized()
            };
        }

        /// <summary>
        /// The id order here is product, device, vendor. Both codes are passed as decimal strings,
        /// so errorCode 128 and additionalCode 17 become "128" and "17", with an empty string as
        /// the third argument.
        /// </summary>
        public string GetErrorTypeMessage(string productId, string deviceId, string vendorId, int errorCode, int additionalCode, string locale)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale))
                .getErrorTypeMessage(errorCode.ToString(), additionalCode.ToString(), string.Empty);
        }

        /// <summary>
        /// Same conversion and lookup as GetErrorTypeMessage, but reads the description instead of
        /// the message.
        /// </summary>
        public string GetErrorTypeDescription(string productId, string deviceId, string vendorId, int errorCode, int additionalCode, string locale)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale))
                .getErrorTypeDescription(errorCode.ToString(), additionalCode.ToString(), string.Empty);
        }

        /// <summary>
        /// Performs one parser lookup per locale and keys each result by the locale string exactly
        /// as given. An empty list yields an empty dictionary. A locale that appears twice makes
        /// Dictionary.Add throw an ArgumentException on its second occurrence.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetAllTranslationTexts(string vendorId, string deviceId, List<string> locales)
        {
            Dictionary<string, Dictionary<string, string>> localizationsList = new Dictionary<string, Dictionary<string, string>>();

            foreach (string locale in locales)
            {
                IoddParser ioddParser = IoddFilesManager
                    .GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale));

                localizationsList.Add(locale, ioddParser.getLocalizations());
            }

            return localizationsList;
        }
    }
}
