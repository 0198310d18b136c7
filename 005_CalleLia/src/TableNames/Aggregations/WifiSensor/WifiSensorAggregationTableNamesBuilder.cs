/*
 * Aggregation table names for base "WifiSensorReportAggregations", using the interval list and
 * ident list from CommonConsts.
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.WifiSensor
{
    public class WifiSensorAggregationTableNamesBuilder : AggregationTableNamesBuilder
    {
        public WifiSensorAggregationTableNamesBuilder() : base("WifiSensorReportAggregations", CommonConsts.AggregationIntervals, CommonConsts.AllowedIntEvalIdents) { }
    }
}
