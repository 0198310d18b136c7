/*
 * A dictionary keyed by each interval's TimeSpan, holding whatever the matching builder produces
 * for that interval.
 */
using System;
using System.Collections.Generic;
using CalleLia.Converters;
using CalleLia.Enums;

namespace CalleLia.TableNames.Aggregations
{
    public class TableNames<TValue> : Dictionary<TimeSpan, TValue>
    {
    }
}
