/*
 * An immutable record of one export time. It holds the raw ticks, whether the raw value lies
 * within a day (zero to 23:59:59.999), and a clamped value supplied by the caller.
 */
using System;

namespace CalleLia.Types.AutoCSVExport
{
    public readonly struct AutoCSVExportTime
    {
        public static readonly TimeSpan Min = new TimeSpan(0L);

        public static readonly TimeSpan Max = new TimeSpan(0, 23, 59, 59, 999);

        public readonly bool IsValid;

        public readonly long Ticks;

        public readonly TimeSpan Adjusted;

        public AutoCSVExportTime(TimeSpan value, TimeSpan adjusted)
        {
            IsValid = (value >= Min && value <= Max);
            Ticks = value.Ticks;
            Adjusted = adjusted;
        }
    }
}
