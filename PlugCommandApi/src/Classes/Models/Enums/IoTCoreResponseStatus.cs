/*
 * Codes a plug can put in a reply's code field, mostly HTTP-style numbers plus device-specific
 * ones. ParseMultJsonResponse casts the raw code to this enum, so codes not listed here still pass
 * through as plain numbers, and only 200 (Ok) counts as success there.
 */
namespace PlugCommandApi.Classes.Models.Enums
{
    public enum IoTCoreResponseStatus
    {
        NotAcceptable  = 406,
        DataModifiedInternally  = 232,
        IoLinkError  = 531,
        InternalServerError  = 500,
        RequestEntityTooLarge  = 413,
        Locked  = 423,
        FailedDependency  = 424,
        RequestUrlTooLong  = 414,
        IpSettingOk  = 233,
        TooManyRequests  = 429,
        OkBlockTransfer  = 231,
        Ok  = 200,
        OkWithReboot  = 230,
        Forbidden  = 403,
        BadRequest  = 400,
        DataIsInvalid  = 530,
        NotImplemented  = 501,
        ServiceUnavailable  = 503,
        PlcConnectedError  = 532,
        WrongChunkSize  = 498,
        NotFound  = 404,
        InsufficientStorage  = 507,
        FileAlreadyOpen  = 598,
        IoLinkEvent = 80
    }
}
