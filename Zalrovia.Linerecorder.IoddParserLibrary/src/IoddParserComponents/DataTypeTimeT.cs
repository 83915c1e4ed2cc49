/*
 * Defines the TimeT data type and picks the base date a raw time value counts from. Hex values
 * below a cutoff constant, and dates before the cutoff year, count from a later base date instead
 * of the earlier one. GetTargetTime maps dates past that later base back onto the earlier one. The
 * valid range is given as OLE Automation dates.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    class DataTypeTimeT : IDataType {

        public const String FORMATTER = "yyyy-MM-ddTHH:mm:ss.fff";

        private static readonly DateTime DATE_FLIP_OVER = new DateTime(1984, 1, 1);
        private static readonly DateTime DATE_START_FLIP_OVER = new DateTime(2036, 2, 7, 6, 28, 16);
        private static readonly DateTime DATE_START_BASE = new DateTime(1900, 1, 1);

        public static readonly DateTime VALUE_USER_MIN = DATE_FLIP_OVER;
        /// <summary>
        /// The maximum is the cutoff date plus 84 years minus one second, the last second before
        /// that anniversary.
        /// </summary>
        public static readonly DateTime VALUE_USER_MAX = DATE_FLIP_OVER.AddYears(84).AddSeconds(-1);

        private const UInt64 VALUE_DATE_FLIP_OVER = 0x9DFF440000000000;

        /// <summary>
        /// Reads the text as base-16; Convert.ToUInt64 throws for non-hex text. A value below the
        /// constant counts as rolled over, so GetBaseTime returns the later start date for it.
        /// </summary>
        private static Boolean IsFlipOverDate(String hexValue) {
            UInt64 intValue = Convert.ToUInt64(hexValue, 16);

            // hexValue is in Flip Over Date Range an has to be interpreted with another base date
            return intValue < VALUE_DATE_FLIP_OVER;
        }

        /// <summary>
        /// Dates earlier than the cutoff count as rolled over and get the later base date.
        /// </summary>
        private static Boolean IsFlipOverDate(DateTime date) {
            return date < DATE_FLIP_OVER;
        }

        public static DateTime GetBaseTime(String hexValue) {
            return GetBaseTime(IsFlipOverDate(hexValue));
        }

        public static DateTime GetBaseTime(DateTime date) {
            return GetBaseTime(IsFlipOverDate(date));
        }

        private static DateTime GetBaseTime(Boolean isFlipOver) {
            return isFlipOver ? DATE_START_FLIP_OVER : DATE_START_BASE;
        }

        /// <summary>
        /// Adds the seconds elapsed since the later start date to the earlier base date: a date ten
        /// seconds after the later start becomes the earlier base plus ten seconds. Dates at or
        /// before the later start are returned unchanged.
        /// </summary>
        public static DateTime GetTargetTime(DateTime date) {
            if (date > DATE_START_FLIP_OVER) {
                TimeSpan timeSpan = date - DATE_START_FLIP_OVER;
                return DATE_START_BASE.AddSeconds(timeSpan.TotalSeconds);
            }
            return date;
        }

        public override string GetDataTypeName() {
            return "TimeT";
        }

        /// <summary>
        /// ToOADate gives days since the OLE Automation epoch as a double, so this date range fits
        /// the numeric min/max contract shared with the other types.
        /// </summary>
        public override double? GetMaxValidValue() {
            return VALUE_USER_MAX.ToOADate();
        }

        public override double? GetMinValidValue() {
            return VALUE_USER_MIN.ToOADate();
        }

        public override Boolean SupportPdOut() {
            return false;
        }

    }

}
