using System;

namespace Common.NetStandard.Utils.DateTimeUtils
{
    /// <summary>
    /// Times as table storage keeps them: from 1601-01-01 to 9999-12-31 UTC.
    /// </summary>
    public static class AzTabsDateTimeHelper
    {
        public static readonly DateTime MinStoreSafe = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static readonly DateTime MaxStoreSafe = new DateTime(9999, 12, 31, 23, 59, 59, DateTimeKind.Utc);

        /// <summary>
        /// True when the time can be stored, e.g. false for default(DateTime).
        /// </summary>
        public static bool IsStoreSafe(DateTime dt)
        {
            return dt >= MinStoreSafe && dt <= MaxStoreSafe;
        }
    }
}
