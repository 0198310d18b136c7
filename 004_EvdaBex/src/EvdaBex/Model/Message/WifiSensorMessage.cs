using System;
using System.Collections.Generic;
using DataProcCommon.Model.Message;

namespace EvdaBex.Model.Message
{
    /// <summary>
    /// A WiFi sensor sample (JSON type 2). Without TimeDeviceSample the arrival time is the
    /// sample time.
    /// </summary>
    public class WifiSensorMessage
    {
        public int JsonType { get; set; }
        public string Sn { get; set; }
        public string Desc { get; set; }
        public DateTime? TimeDeviceSample { get; set; }
        public List<SensorChannel> Channels { get; set; }
    }
}
