/*
 * One PrecompState table name per interval in CommonConsts, built from base
 * "WifiSensorReportPrecompState".
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.WifiSensor
{
    public class WifiSensorPrecompStateTableNamesBuilder : PrecompStateTableNamesBuilder
    {
        public WifiSensorPrecompStateTableNamesBuilder() : base("WifiSensorReportPrecompState", CommonConsts.AggregationIntervals) { }
    }
}
