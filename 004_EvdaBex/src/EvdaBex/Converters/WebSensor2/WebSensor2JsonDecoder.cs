/*
 * Turns a parsed type 5 object into a WebSensor2Message. The required fields are checked first,
 * and each channel becomes a binary or analog channel. The remaining header fields are then
 * converted and the decoded channel list attached.
 */
using System.Collections.Generic;
using System.IO;
using DataProcCommon.Converters.Common;
using DataProcCommon.Model.Message;
using Newtonsoft.Json.Linq;

namespace EvdaBex.Converters.WebSensor2
{
    public static class WebSensor2JsonDecoder
    {
        /// <summary>
        /// Decodes a JSON type 5 object. A channel with State is binary, any other analog (Value,
        /// or IsValueCorrect false with ValueError).
        /// </summary>
        public static WebSensor2Message Parse(JObject obj)
        {
            LikeWifiSensJsonDecoderHelper.RequireFields(obj, "JsonType", "Sn", "Channels");
            var channels = obj["Channels"] as JArray;
            if (channels == null || channels.Count == 0)
                throw new InvalidDataException("Channels must be a non-empty array.");

            var list = new List<WebSensor2Channel>();
            foreach (JObject ch in channels)
            {
                LikeWifiSensJsonDecoderHelper.RequireFields(ch, "Nr", "Quant");
                // A State key counts as present even when its value is JSON null.
                if (ch["State"] != null)
                {
                    list.Add(ch.ToObject<WebSensor2BinaryChannel>());
                }
                else
                {
                    // When IsValueCorrect is present and false, ValueError is required; when it is
                    // absent or true, Value is required. For example, IsValueCorrect false with
                    // ValueError 3 passes without any Value.
                    if (ch["IsValueCorrect"] != null && !ch.Value<bool>("IsValueCorrect"))
                        LikeWifiSensJsonDecoderHelper.RequireFields(ch, "ValueError");
                    else
                        LikeWifiSensJsonDecoderHelper.RequireFields(ch, "Value");
                    var analog = ch.ToObject<WebSensor2AnalogChannel>();
                    // A missing IsValueCorrect is taken as true, whatever default the conversion
                    // left; a flag present in the JSON is kept.
                    analog.IsValueCorrect = ch["IsValueCorrect"] == null || analog.IsValueCorrect;
                    list.Add(analog);
                }
            }

            // The clone leaves the caller's object intact. Removing Channels keeps ToObject from
            // converting them a second time, since the decoded list replaces them.
            var header = (JObject)obj.DeepClone();
            header.Remove("Channels");
            var msg = header.ToObject<WebSensor2Message>();
            msg.Channels = list;
            return msg;
        }
    }
}
