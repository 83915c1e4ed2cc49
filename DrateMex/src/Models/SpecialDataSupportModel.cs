/*
 * Enums for event modes and states, security levels, theme, plug and sensor kinds, and Wi-Fi
 * security.
 */
using System.Runtime.CompilerServices;

namespace DrateMex.Models
{
    public enum EventMode
    {
        Reserved = 0,
        SingleShotEvent = 1,
        /// <summary>
        /// Appears is 3 and Disappears is 2, so declaration order does not match numeric order, and
        /// code must compare by value.
        /// </summary>
        Appears = 3,
        Disappears = 2
    }

    public enum SecurityLevel
    {
        /// <summary>
        /// ifmadmin is 0 and the following members count up, so none is 8 and unknown is 9.
        /// </summary>
        ifmadmin = 0,
        ifmservice,
        admin,
        sadmin,
        sservice,
        nadmin,
        nservice,
        iec,
        none,
        unknown
    }

    public enum UITheme
    {
        Bright = 0,
        Dark = 1
    }

    public enum PlugType
    {
        Inline = 0,
        Multi = 1
    }

    public enum SensorName
    {
        MVQ = 0,
        TCC = 1,
        TN = 2,
        LR = 3,
        GENERIC = 4
    }

    public enum EventState
    {
        Error = 3,
        Warning = 2,
        Notification = 1,
        Reserved = 0
    }

    public enum WifiSecurity
    {
        None = 0,
        WPA_PSK = 1,
        WPA_EAP = 2
    }
}
