/*
 * Converts between the AutoCSVExportDays bit set and an ordered list of week days. Each day owns
 * one bit, from Sunday 1 up to Saturday 64. The Overflow flag records that the list starts later
 * in the week than it continues, which makes ToList read the table backwards. For a non-zero
 * export type, the list is cut or padded to exactly two entries.
 */
using System;
using System.Collections.Generic;

namespace CalleLia.Types.AutoCSVExport
{
    public static class AutoCSVExportDaysConverter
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
        /// Example: Monday|Friday gives [Monday, Friday], and with Overflow it gives [Friday,
        /// Monday]. Zero days, or Overflow alone, gives an empty list.
        /// </summary>
        public static List<DayOfWeek> ToList(AutoCSVExportDays days, AutoCSVExportType type)
        {
            List<DayOfWeek> list = new List<DayOfWeek>();
            int start = 0;
            int end = Relations.Length;
            int step = 1;
            if (days.HasFlag(AutoCSVExportDays.Overflow))
            {
                days = days ^ AutoCSVExportDays.Overflow;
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
                // Non-zero types keep exactly two entries: a single day is repeated, e.g.
                // [Tuesday, Tuesday], and from three days on only the first two in walking order
                // survive.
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
        /// A null list returns Default. Each listed day sets its bit, so repeats are harmless; a
        /// value outside Sunday to Saturday makes FindIndex return -1 and the indexing throw.
        /// </summary>
        public static AutoCSVExportDays FromList(List<DayOfWeek> days)
        {
            AutoCSVExportDays result = AutoCSVExportDays.Default;
            if (days != null)
            {
                int firstIndex = Relations.Length;
                int secondIndex = Relations.Length;
                for (int j = days.Count - 1; j >= 0; j--)
                {
                    // secondIndex trails firstIndex by one step, so after the loop firstIndex is the
                    // first entry and secondIndex the second.
                    secondIndex = firstIndex;
                    firstIndex = Array.FindIndex(Relations, x => x[0] == (int)days[j]);
                    result |= (AutoCSVExportDays)Relations[firstIndex][1];
                }
                // Example: [Saturday, Tuesday] gives 64|4 plus Overflow, while [Tuesday, Saturday]
                // gives 64|4 alone.
                if (firstIndex > secondIndex)
                {
                    result |= AutoCSVExportDays.Overflow;
                }
            }
            return result;
        }
    }
}
