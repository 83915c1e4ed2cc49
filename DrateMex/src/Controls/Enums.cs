/*
 * Plain configuration-screen enums without explicit numbers, so each member's value is its
 * position from 0.
 */
namespace DrateMex.Controls
{
    public enum DirtyChangeType
    {
        Angle,
        Tolerance,
        Hysteresis,
        OffsetValue,
        SealValue,
        TimoutVlaue,
        OpeningTimeLowerValue,
        OpeningTimeUpperValue,
        ClosingTimeLowerValue,
        ClosingTimeUpperValue,
        AEP,
        ASP,
        CCL
    }

    public enum ConfigurationSteps
    {
        Identification,
        SSC1,
        SSC2,
        SSC3,
        Offset,
        TimeDefination,
        Setup
    }

    public enum Status
    {
        Active,
        InActive,
    }

    public enum SSCEnum
    {
        SSC1,
        SSC2,
        SSC3,
        /// <summary>
        /// OFFSET is 3 here, but Offset is 4 in ConfigurationSteps, so these enums don't convert
        /// into each other by number.
        /// </summary>
        OFFSET
    }
}
