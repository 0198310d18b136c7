/*
 * The template for the table-name builders: subclasses supply CreateItem, and Build runs it once
 * per configured interval.
 */
using CalleLia.Converters;
using CalleLia.Enums;

namespace CalleLia.TableNames.Aggregations
{
    public abstract class TableNamesBuilder<TItem, TSet> where TSet : TableNames<TItem>, new()
    {
        protected string baseName;

        protected AggregationIntervalEnum[] intervals;

        public TableNamesBuilder(string baseName, AggregationIntervalEnum[] intervals)
        {
            this.baseName = baseName;
            this.intervals = intervals;
        }

        /// <summary>
        /// Each call returns a new set. AggregationIntervalConverter supplies the suffix and the
        /// TimeSpan key, so two intervals with the same TimeSpan make Add throw, and an empty
        /// interval array yields an empty set.
        /// </summary>
        public TSet Build()
        {
            TSet tableNames = new TSet();
            foreach (AggregationIntervalEnum aggregationInterval in intervals)
            {
                AggregationIntervalConverter.GetValues(aggregationInterval, out string intervalSuffix, out var interval);
                tableNames.Add(interval, CreateItem(intervalSuffix));
            }
            return tableNames;
        }

        protected abstract TItem CreateItem(string intervalSuffix);
    }
}
