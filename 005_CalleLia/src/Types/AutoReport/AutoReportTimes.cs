/*
 * The start and end of a report window, each stored raw and also clamped into a single day, with
 * validity taken from the raw inputs.
 */
using System;

namespace CalleLia.Types.AutoReport
{
    public class AutoReportTimes
    {
        public readonly bool IsValid;

        public readonly AutoReportTime From;

        public readonly AutoReportTime Till;

        /// <summary>
        /// An all-day range sets 00:00 to 23:59:59.999 regardless of input. Otherwise an
        /// out-of-range bound is clamped; for example, till = 24:00 becomes 23:59:59.999 but leaves
        /// IsValid false, because AutoReportTime judges the unclamped value.
        /// </summary>
        public AutoReportTimes(bool isAllDayRange, TimeSpan fromTime, TimeSpan tillTime)
        {
            TimeSpan fromTimeAdjusted = fromTime;
            TimeSpan tillTimeAdjusted = tillTime;
            if (isAllDayRange || fromTimeAdjusted < AutoReportTime.Min)
            {
                fromTimeAdjusted = AutoReportTime.Min;
            }
            else if (fromTimeAdjusted > AutoReportTime.Max)
            {
                fromTimeAdjusted = AutoReportTime.Max;
            }
            if (isAllDayRange || tillTimeAdjusted > AutoReportTime.Max)
            {
                tillTimeAdjusted = AutoReportTime.Max;
            }
            else if (tillTimeAdjusted < AutoReportTime.Min)
            {
                tillTimeAdjusted = AutoReportTime.Min;
            }
            From = new AutoReportTime(fromTime, fromTimeAdjusted);
            Till = new AutoReportTime(tillTime, tillTimeAdjusted);
            IsValid = (From.IsValid && Till.IsValid);
        }

        /// <summary>
        /// The same rules, with both bounds given as tick counts.
        /// </summary>
        public AutoReportTimes(bool isAllDayRange, long fromTimeAsTicks, long tillTimeAsTicks)
            : this(isAllDayRange, new TimeSpan(fromTimeAsTicks), new TimeSpan(tillTimeAsTicks))
        {
        }
    }
}
