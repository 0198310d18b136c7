using System;
using CalleLia.Enums;

namespace CalleLia.Converters
{
    public static class AggregationIntervalConverter
    {
        /// <summary>
        /// Gives the table-name suffix and the length of an interval, e.g. OneHour gives "1H" and
        /// one hour.
        /// </summary>
        public static void GetValues(AggregationIntervalEnum aggregationInterval, out string intervalSuffix, out TimeSpan interval)
        {
            switch (aggregationInterval)
            {
                case AggregationIntervalEnum.OneHour:
                    intervalSuffix = "1H";
                    interval = TimeSpan.FromHours(1);
                    break;
                case AggregationIntervalEnum.OneDay:
                    intervalSuffix = "1D";
                    interval = TimeSpan.FromDays(1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(aggregationInterval), aggregationInterval, null);
            }
        }
    }
}
