/*
 * Converts between the AutoReportDays bit set and an ordered day list, and answers questions about
 * the report's day span. Days map to bits from Sunday 1 to Saturday 64. Overflow means the span
 * runs past Saturday into the next week, so ToList reads the table from Saturday down.
 * IsDayInDayReport and GetLastDayOfWeekInReport both go through ToList and rely on its two-entry
 * start-and-end form for non-zero types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleLia.Types.AutoReport
{
    public static class AutoReportDaysConverter
    {
        private static readonly int[][] Relations = new int[][] {
            new int[] { (int)DayOfWeek.Sunday, 1 },
            new int[] { (int)DayOfWeek.Monday, 2 },
            new int[] { (int)DayOfWeek.Tuesday, 4 },
            new int[] { (int)DayOfWeek.Wednesday, 8 },
            new int[] { (int)DayOfWeek.Thursday, 16 },
            new int[] { (int)DayOfWeek.Friday, 32 },
            new int[] { (int)DayOfWeek.Saturday, 64 },
        };

        /// <summary>
        /// Example: Tuesday|Thursday|Saturday with a non-zero type gives [Tuesday, Thursday], while
        /// type 0 returns all three. Zero days gives an empty list.
        /// </summary>
        public static List<DayOfWeek> ToList(AutoReportDays days, AutoReportType type)
        {
            List<DayOfWeek> list = new List<DayOfWeek>();
            int start = 0;
            int end = Relations.Length;
            int step = 1;
            // XOR removes only the Overflow bit, which is known to be set here, so the day bits
            // stay for the loop.
            if (days.HasFlag(AutoReportDays.Overflow))
            {
                days = days ^ AutoReportDays.Overflow;
                start = Relations.Length - 1;
                end = -1;
                step = -1;
            }
            if (days != 0)
            {
                for (int index = start; index != end; index += step)
                {
                    if ((Relations[index][1] & (byte)days) != 0)
                    {
                        list.Add((DayOfWeek)Relations[index][0]);
                    }
                }
                if (type != 0)
                {
                    int range = list.Count;
                    switch (range)
                    {
                        case 1:
                            list.Add(list[0]);
                            break;
                        case 2:
                            break;
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                            list.RemoveRange(2, range - 2);
                            break;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// A null list returns Default, and a repeated day just sets its bit again.
        /// </summary>
        public static AutoReportDays FromList(List<DayOfWeek> days)
        {
            AutoReportDays result = AutoReportDays.Default;
            if (days != null)
            {
                int firstIndex = Relations.Length;
                int secondIndex = Relations.Length;
                // Walking backwards leaves firstIndex on the first entry and secondIndex on the
                // second for the Overflow test.
                for (int j = days.Count - 1; j >= 0; j--)
                {
                    secondIndex = firstIndex;
                    firstIndex = Array.FindIndex(Relations, x => x[0] == (int)days[j]);
                    result |= (AutoReportDays)Relations[firstIndex][1];
                }
                // Only the first two entries decide the order. Overflow is set when the first
                // comes later in the week, e.g. [Friday, Monday]. A single day or an empty list
                // never sets it, because secondIndex stays at Relations.Length.
                if (firstIndex > secondIndex)
                {
                    result |= AutoReportDays.Overflow;
                }
            }
            return result;
        }

        /// <summary>
        /// Zero days is never in the report, and Monthly always is; both are decided before any
        /// list is built. Type 0 checks plain membership.
        /// </summary>
        public static bool IsDayInDayReport(DayOfWeek day, AutoReportDays autoReportDays, AutoReportType autoReportType)
        {
            if (autoReportDays == 0)
            {
                return false;
            }
            if (autoReportType == AutoReportType.Monthly)
            {
                return true;
            }
            List<DayOfWeek> list = ToList(autoReportDays, autoReportType);
            switch (autoReportType)
            {
                case 0:
                    return list.Contains(day);
                // Weekly uses the two-entry start and end. Without Overflow, [Monday, Friday] lets
                // Wednesday (3) pass because 1 <= 3 <= 5. With Overflow, [Friday, Monday] lets
                // Saturday (6) pass on 5 <= 6, while Wednesday fails both 5 <= 3 and 3 <= 1.
                case AutoReportType.Weekly:
                    {
                        int first = (int)list.First();
                        int last = (int)list.Last();
                        int dayNum = (int)day;
                        if (!autoReportDays.HasFlag(AutoReportDays.Overflow))
                        {
                            return first <= dayNum && dayNum <= last;
                        }
                        return first <= dayNum || dayNum <= last;
                    }
                // Any other type throws NotImplementedException.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Orders the span's days by how far each lies after firstDayOfWeek, wrapping modulo 7, and
        /// returns the furthest. Example: with firstDayOfWeek Monday, [Friday, Tuesday] gives
        /// offsets 4 and 1, so the result is Friday. An empty set throws ArgumentException naming
        /// autoReportDays.
        /// </summary>
        public static DayOfWeek GetLastDayOfWeekInReport(DayOfWeek firstDayOfWeek, AutoReportDays autoReportDays)
        {
            List<DayOfWeek> list = ToList(autoReportDays, AutoReportType.Weekly);
            if (list == null || list.Count == 0)
            {
                throw new ArgumentException("AutoReportDays neobsahuje žádný den", "autoReportDays");
            }
            return list.OrderBy(d => ((int)d - (int)firstDayOfWeek + 7) % 7).ToList().Last();
        }
    }
}
