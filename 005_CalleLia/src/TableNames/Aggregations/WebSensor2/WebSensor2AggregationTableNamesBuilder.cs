/*
 * Aggregation table names for base "WebSensor2ReportAggregations", using the interval list and
 * ident list from CommonConsts.
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.WebSensor2
{
    public class WebSensor2AggregationTableNamesBuilder : AggregationTableNamesBuilder
    {
        public WebSensor2AggregationTableNamesBuilder() : base("WebSensor2ReportAggregations", CommonConsts.AggregationIntervals, CommonConsts.AllowedIntEvalIdents) { }
    }
}
