/*
 * Aggregation table names for base "MSReportAggregations", using the interval list and ident list
 * from CommonConsts.
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.MS
{
    public class MSAggregationTableNamesBuilder : AggregationTableNamesBuilder
    {
        public MSAggregationTableNamesBuilder() : base("MSReportAggregations", CommonConsts.AggregationIntervals, CommonConsts.AllowedIntEvalIdents) { }
    }
}
