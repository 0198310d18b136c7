/*
 * Pairs the start and end times of an export window, clamping each into one day while keeping the
 * raw values' validity.
 */
using System;

namespace CalleLia.Types.AutoCSVExport
{
    public class AutoCSVExportTimes
    {
        public readonly bool IsValid;

        public readonly AutoCSVExportTime From;

        public readonly AutoCSVExportTime Till;

        /// <summary>
        /// An all-day range forces 00:00 to 23:59:59.999. Otherwise each bound is clamped: from =
        /// -1 h adjusts to 00:00, and till = 25 h adjusts to 23:59:59.999. IsValid still judges the
        /// raw values, so either example leaves it false even though Adjusted is usable.
        /// </summary>
        public AutoCSVExportTimes(bool isAllDayRange, TimeSpan fromTime, TimeSpan tillTime)
        {
            TimeSpan fromTimeAdjusted = fromTime;
            TimeSpan tillTimeAdjusted = tillTime;
            if (isAllDayRange || fromTimeAdjusted < AutoCSVExportTime.Min)
            {
                fromTimeAdjusted = AutoCSVExportTime.Min;
            }
            else if (fromTimeAdjusted > AutoCSVExportTime.Max)
            {
                fromTimeAdjusted = AutoCSVExportTime.Max;
            }
            if (isAllDayRange || tillTimeAdjusted > AutoCSVExportTime.Max)
            {
                tillTimeAdjusted = AutoCSVExportTime.Max;
            }
            else if (tillTimeAdjusted < AutoCSVExportTime.Min)
            {
                tillTimeAdjusted = AutoCSVExportTime.Min;
            }
            From = new AutoCSVExportTime(fromTime, fromTimeAdjusted);
            Till = new AutoCSVExportTime(tillTime, tillTimeAdjusted);
            IsValid = (From.IsValid && Till.IsValid);
        }

        /// <summary>
        /// The same rules, with both bounds given as tick counts.
        /// </summary>
        public AutoCSVExportTimes(bool isAllDayRange, long fromTimeAsTicks, long tillTimeAsTicks)
            : this(isAllDayRange, new TimeSpan(fromTimeAsTicks), new TimeSpan(tillTimeAsTicks))
        {
        }
    }
}
