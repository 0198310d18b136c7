/*
 * A per-interval map from evaluation ident to aggregation table name.
 */
using System.Collections.Generic;

namespace CalleLia.TableNames.Aggregations
{
    public class AggregationTableNames : TableNames<Dictionary<int, string>>
    {
    }
}
