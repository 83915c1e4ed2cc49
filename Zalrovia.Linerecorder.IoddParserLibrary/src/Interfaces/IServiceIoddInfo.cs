/*
 * Declares lookups of device metadata keyed by vendor and device identifiers. A product identifier
 * is added where the answer varies by product variant, and a locale where it varies by language.
 * GetAllDeviceInformation bundles several of these answers into one IoddDeviceServiceInformation.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System;
using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Interfaces
{
    public interface IServiceIoddInfo
    {
        string GetVendorUrl(string vendorId, string deviceId, string locale);
        /// <summary>
        /// Two versions are exposed separately: the IODD specification version the description
        /// follows, and the version of the description file itself.
        /// </summary>
        Version GetIoddSpecVersion(string vendorId, string deviceId);
        Version GetIoddFileVersion(string vendorId, string deviceId);
        string GetDeviceFamily(string vendorId, string deviceId, string locale);
        /// <summary>
        /// Returns the picture as a Base64 string rather than raw bytes.
        /// </summary>
        string GetDevicePictureBase64(string vendorId, string deviceId, string productId);
        string GetDeviceDescription(string vendorId, string deviceId, string productId, string locale);
        string GetVendorName(string vendorId, string deviceId);
        string GetProductName(string vendorId, string deviceId, string productId, string locale);
        List<string> GetDeviceCapabilities(string vendorId, string deviceId, string productId);
        IoddDeviceServiceInformation GetAllDeviceInformation(string vendorId, string deviceId, string productId, string locale);
        /// <summary>
        /// Takes productId first and vendorId third, the reverse of the other members, so
        /// positional callers must follow this order; error and additional codes are integers here.
        /// </summary>
        string GetErrorTypeMessage(string productId, string deviceId, string vendorId, int errorCode, int additionalCode, string locale);
        string GetErrorTypeDescription(string productId, string deviceId, string vendorId, int errorCode, int additionalCode, string locale);

        Dictionary<string, Dictionary<string, string>> GetAllTranslationTexts(string vendorId, string deviceId,
            List<string> locales);
    }
}
