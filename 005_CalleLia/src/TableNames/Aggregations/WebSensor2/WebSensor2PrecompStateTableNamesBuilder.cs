/*
 * One PrecompState table name per interval in CommonConsts, built from base
 * "WebSensor2ReportPrecompState".
 */
using CalleLia.Consts;

namespace CalleLia.TableNames.Aggregations.WebSensor2
{
    public class WebSensor2PrecompStateTableNamesBuilder : PrecompStateTableNamesBuilder
    {
        public WebSensor2PrecompStateTableNamesBuilder() : base("WebSensor2ReportPrecompState", CommonConsts.AggregationIntervals) { }
    }
}
