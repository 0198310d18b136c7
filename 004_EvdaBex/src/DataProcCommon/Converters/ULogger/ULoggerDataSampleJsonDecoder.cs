/*
 * Validates a U-Logger payload item by item and converts each item into ULoggerDataSample. The
 * first invalid item throws, so no partial list is ever returned.
 */
using System.Collections.Generic;
using System.IO;
using DataProcCommon.Converters.Common;
using DataProcCommon.Model.Message;
using Newtonsoft.Json.Linq;

namespace DataProcCommon.Converters.ULogger
{
    /// <summary>
    /// Decodes a U-Logger payload: a JSON array of samples, each with Sn, Time and Channels.
    /// </summary>
    public class ULoggerDataSampleJsonDecoder
    {
        public List<ULoggerDataSample> Parse(string json)
        {
            // Text that is not a JSON array throws JsonReaderException.
            var array = JArray.Parse(json);
            if (array.Count == 0)
                throw new InvalidDataException("U-Logger payload holds no sample.");

            var samples = new List<ULoggerDataSample>();
            foreach (var item in array)
            {
                var obj = item as JObject;
                if (obj == null)
                    throw new InvalidDataException("U-Logger sample must be a JSON object.");
                // Sn and Time must be present and non-null. Channels must be a non-empty array
                // whose channels each have Nr, Quant and exactly one of Value and ValueError.
                LikeWifiSensJsonDecoderHelper.RequireFields(obj, "Sn", "Time");
                LikeWifiSensJsonDecoderHelper.RequireSensorChannels(obj);
                samples.Add(obj.ToObject<ULoggerDataSample>());
            }
            return samples;
        }
    }
}
