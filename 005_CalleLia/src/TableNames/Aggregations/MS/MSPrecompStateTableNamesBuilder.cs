/*
 * One PrecompState table name per interval in CommonConsts, built from base
 * "MSReportPrecompState".
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.MS
{
    public class MSPrecompStateTableNamesBuilder : PrecompStateTableNamesBuilder
    {
        public MSPrecompStateTableNamesBuilder() : base("MSReportPrecompState", CommonConsts.AggregationIntervals) { }
    }
}
