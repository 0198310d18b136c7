/*
 * Aggregation table names for base "ULoggerReportAggregations", using the interval list and ident
 * list from CommonConsts.
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.ULogger
{
    public class ULoggerAggregationTableNamesBuilder : AggregationTableNamesBuilder
    {
        public ULoggerAggregationTableNamesBuilder() : base("ULoggerReportAggregations", CommonConsts.AggregationIntervals, CommonConsts.AllowedIntEvalIdents) { }
    }
}
