namespace DataProcCommon.Model.Message
{
    /// <summary>
    /// One analog channel of a WiFi sensor or U-Logger sample: Value, or ValueError (1..16) when
    /// the device could not measure.
    /// </summary>
    public class SensorChannel
    {
        public int Nr { get; set; }
        public string Quant { get; set; }
        public string Unit { get; set; }
        public double? Value { get; set; }
        public byte? ValueError { get; set; }
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }
    }
}
