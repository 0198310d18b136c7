/*
 * Aggregation table names for base "LoraSensorReportAggregations", using the interval list and
 * ident list from CommonConsts.
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.LoraSensor
{
    public class LoraSensorAggregationTableNamesBuilder : AggregationTableNamesBuilder
    {
        public LoraSensorAggregationTableNamesBuilder() : base("LoraSensorReportAggregations", CommonConsts.AggregationIntervals, CommonConsts.AllowedIntEvalIdents) { }
    }
}
