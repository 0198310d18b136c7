/*
 * One PrecompState table name per interval in CommonConsts, built from base
 * "SigfoxReportPrecompState".
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.Sigfox
{
    public class SigfoxPrecompStateTableNamesBuilder : PrecompStateTableNamesBuilder
    {
        public SigfoxPrecompStateTableNamesBuilder() : base("SigfoxReportPrecompState", CommonConsts.AggregationIntervals) { }
    }
}
