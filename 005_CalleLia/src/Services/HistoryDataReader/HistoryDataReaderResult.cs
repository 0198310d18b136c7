/*
 * A batch of read items, and whether the last sample was reached.
 */
using System.Collections.Generic;

namespace CalleLia.Services.HistoryDataReader
{
    public class HistoryDataReaderResult<T>
    {
        public List<T> Data { get; set; }

        public bool LastSampleReached { get; set; }
    }
}
