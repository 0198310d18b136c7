/*
 * Produces one name per interval by appending the interval suffix and "DT" to the base name; for
 * example, base "B" and suffix "S" give "BSDT".
 */
using Dapper;
using CalleLia.Enums;

namespace CalleLia.TableNames.Aggregations
{
    public class PrecompStateTableNamesBuilder : TableNamesBuilder<string, PrecompStateTableNames>
    {
        public PrecompStateTableNamesBuilder(string baseName, AggregationIntervalEnum[] intervals) : base(baseName, intervals) { }

        protected override string CreateItem(string intervalSuffix)
        {
            return $"{baseName}{intervalSuffix}DT";
        }
    }
}
