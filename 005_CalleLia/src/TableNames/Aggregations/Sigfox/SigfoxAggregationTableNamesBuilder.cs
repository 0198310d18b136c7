/*
 * Aggregation table names for base "SigfoxReportAggregations", using the interval list and ident
 * list from CommonConsts.
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.Sigfox
{
    public class SigfoxAggregationTableNamesBuilder : AggregationTableNamesBuilder
    {
        public SigfoxAggregationTableNamesBuilder() : base("SigfoxReportAggregations", CommonConsts.AggregationIntervals, CommonConsts.AllowedIntEvalIdents) { }
    }
}
