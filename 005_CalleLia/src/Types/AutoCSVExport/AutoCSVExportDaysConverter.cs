using System;
using System.Collections.Generic;

namespace CalleLia.Types.AutoCSVExport
{
    public static class AutoCSVExportDaysConverter
    {
        /// <summary>
        /// Same day bits as the auto report converter, e.g. Wednesday is 8 in both.
        /// </summary>
        private static readonly int[][] Relations = new Int32[][] {
            new int[] { (int)DayOfWeek.Sunday, 1 },
            new int[] { (int)DayOfWeek.Monday, 2 },
            new int[] { (int)DayOfWeek.Tuesday, 4 },
            new int[] { (int)DayOfWeek.Wednesday, 8 },
            new int[] { (int)DayOfWeek.Thursday, 16 },
            new int[] { (int)DayOfWeek.Friday, 32 },
            new int[] { (int)DayOfWeek.Saturday, 64 },
        };

        /// <summary>
        /// Expands flags into days. With Overflow set they run from Saturday back to Sunday, so a
        /// wrapping range starts first. A non-zero type trims or doubles the result to exactly two
        /// entries.
        /// </summary>
        public static List<DayOfWeek> ToList(AutoCSVExportDays days, AutoCSVExportType type)
        {
            List<DayOfWeek> list = new List<DayOfWeek>();
            int r = 0;
            int e = Relations.Length;
            int i = 1;
            if (days.HasFlag(AutoCSVExportDays.Overflow))
            {
                days = days ^ AutoCSVExportDays.Overflow;
                r = Relations.Length - 1;
                e = -1;
                i = -1;
            }
            if (days != 0)
            {
                for (int c = r; c != e; c += i)
                {
                    if ((Relations[c][1] & (byte)days) != 0)
                    {
                        list.Add((DayOfWeek)Relations[c][0]);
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
        /// Sets Overflow when the first listed day falls later in the week than the second. A value
        /// outside Sunday to Saturday makes the indexing throw.
        /// </summary>
        public static AutoCSVExportDays FromList(List<DayOfWeek> days)
        {
            AutoCSVExportDays val = AutoCSVExportDays.Default;
            if (days != null)
            {
                int p = Relations.Length;
                int k = Relations.Length;
                for (int j = days.Count - 1; j >= 0; j--)
                {
                    // k trails p by one step, so after the loop p is the first entry and k the
                    // second.
                    k = p;
                    p = Array.FindIndex(Relations, (int[] x) => x[0] == (int)days[j]);
                    val |= (AutoCSVExportDays)Relations[p][1];
                }
                if (p > k)
                {
                    val |= AutoCSVExportDays.Overflow;
                }
            }
            return val;
        }
    }
}
