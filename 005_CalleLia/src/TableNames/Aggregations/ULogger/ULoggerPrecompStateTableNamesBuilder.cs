/*
 * One PrecompState table name per interval in CommonConsts, built from base
 * "ULoggerReportPrecompState".
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.ULogger
{
    public class ULoggerPrecompStateTableNamesBuilder : PrecompStateTableNamesBuilder
    {
        public ULoggerPrecompStateTableNamesBuilder() : base("ULoggerReportPrecompState", CommonConsts.AggregationIntervals) { }
    }
}
