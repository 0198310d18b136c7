/*
 * One report time: its raw ticks, whether the raw value falls within a day from zero to
 * 23:59:59.999, and a clamped value chosen by the caller.
 */
using System;

namespace CalleLia.Types.AutoReport
{
    public struct AutoReportTime
    {
        public static readonly TimeSpan Min = new TimeSpan(0L);

        public static readonly TimeSpan Max = new TimeSpan(0, 23, 59, 59, 999);

        public readonly bool IsValid;

        public readonly long Ticks;

        public readonly TimeSpan Adjusted;

        public AutoReportTime(TimeSpan value, TimeSpan adjusted)
        {
            IsValid = (value >= Min && value <= Max);
            Ticks = value.Ticks;
            Adjusted = adjusted;
        }
    }
}
