using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DataProcCommon.Converters.Common
{
    /// <summary>
    /// Shared by the decoders of JSON objects that carry their type in JsonType (2 = WiFi
    /// sensor, 5 = WebSensor2).
    /// </summary>
    public static class LikeWifiSensJsonDecoderHelper
    {
        /// <summary>
        /// Parses the object and returns its JsonType; text that is not a JSON object throws
        /// JsonReaderException, an object without JsonType InvalidDataException.
        /// </summary>
        public static int ParseType(string json, out JObject obj)
        {
            obj = JObject.Parse(json);
            RequireFields(obj, "JsonType");
            return obj.Value<int>("JsonType");
        }

        /// <summary>
        /// Throws InvalidDataException naming the first field that is missing or null.
        /// </summary>
        internal static void RequireFields(JObject obj, params string[] names)
        {
            var missing = names.FirstOrDefault(name => obj[name] == null || obj[name].Type == JTokenType.Null);
            if (missing != null)
                throw new InvalidDataException($"Required field '{missing}' is missing.");
        }

        /// <summary>
        /// Checks the channels of a WiFi sensor or U-Logger sample: each has Nr, Quant and either
        /// Value or ValueError.
        /// </summary>
        internal static void RequireSensorChannels(JObject obj)
        {
            RequireFields(obj, "Channels");
            var channels = obj["Channels"] as JArray;
            if (channels == null || channels.Count == 0)
                throw new InvalidDataException("Channels must be a non-empty array.");
            foreach (JObject ch in channels)
            {
                RequireFields(ch, "Nr", "Quant");
                if ((ch["Value"] == null) == (ch["ValueError"] == null))
                    throw new InvalidDataException($"Channel {ch["Nr"]} needs either Value or ValueError.");
            }
        }
    }
}
