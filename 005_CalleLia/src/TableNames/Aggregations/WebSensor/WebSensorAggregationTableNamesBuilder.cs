/*
 * Aggregation table names for base "WebSensorReportAggregations", using the interval list and
 * ident list from CommonConsts.
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.WebSensor
{
    public class WebSensorAggregationTableNamesBuilder : AggregationTableNamesBuilder
    {
        public WebSensorAggregationTableNamesBuilder() : base("WebSensorReportAggregations", CommonConsts.AggregationIntervals, CommonConsts.AllowedIntEvalIdents) { }
    }
}
