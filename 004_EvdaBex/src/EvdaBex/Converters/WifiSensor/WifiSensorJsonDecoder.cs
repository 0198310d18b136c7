using DataProcCommon.Converters.Common;
using EvdaBex.Model.Message;
using Newtonsoft.Json.Linq;

namespace EvdaBex.Converters.WifiSensor
{
    public static class WifiSensorJsonDecoder
    {
        /// <summary>
        /// Decodes a JSON type 2 object; Sn and Channels are required.
        /// </summary>
        public static WifiSensorMessage Parse(JObject obj)
        {
            LikeWifiSensJsonDecoderHelper.RequireFields(obj, "JsonType", "Sn");
            LikeWifiSensJsonDecoderHelper.RequireSensorChannels(obj);
            return obj.ToObject<WifiSensorMessage>();
        }
    }
}
