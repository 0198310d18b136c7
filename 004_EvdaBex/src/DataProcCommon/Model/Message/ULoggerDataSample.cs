using System;
using System.Collections.Generic;

namespace DataProcCommon.Model.Message
{
    /// <summary>
    /// One logged U-Logger sample; a payload carries an array of them.
    /// </summary>
    public class ULoggerDataSample
    {
        public string Sn { get; set; }
        public DateTime Time { get; set; }
        public List<SensorChannel> Channels { get; set; }
    }
}
