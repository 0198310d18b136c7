/*
 * One PrecompState table name per interval in CommonConsts, built from base
 * "WebSensorReportPrecompState".
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.WebSensor
{
    public class WebSensorPrecompStateTableNamesBuilder : PrecompStateTableNamesBuilder
    {
        public WebSensorPrecompStateTableNamesBuilder() : base("WebSensorReportPrecompState", CommonConsts.AggregationIntervals) { }
    }
}
