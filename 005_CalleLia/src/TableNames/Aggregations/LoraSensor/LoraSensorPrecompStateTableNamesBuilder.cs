/*
 * One PrecompState table name per interval in CommonConsts, built from base
 * "LoraSensorReportPrecompState".
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.LoraSensor
{
    public class LoraSensorPrecompStateTableNamesBuilder : PrecompStateTableNamesBuilder
    {
        public LoraSensorPrecompStateTableNamesBuilder() : base("LoraSensorReportPrecompState", CommonConsts.AggregationIntervals) { }
    }
}
