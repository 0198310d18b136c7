using System;
using System.Collections.Generic;
using EvdaBex.Model.RawMessage;

namespace EvdaBex.Model.Message
{
    /// <summary>
    /// One decoded LoRa sensor uplink: the payload's header flags and channels, and what the
    /// network server reported about its reception.
    /// </summary>
    public class LoraSensorMessage
    {
        // --- payload header ---
        public byte MsgUp { get; set; }
        public byte FrmCnt { get; set; }
        public byte Bat { get; set; }
        public byte Kind { get; set; }
        public byte NConf { get; set; }
        public bool OFFButtonEn { get; set; }
        public bool LastConfSource { get; set; }
        public bool RemoteDis { get; set; }
        public bool AuditTrailMode { get; set; }
        public bool RFPwrMax { get; set; }
        public bool DisplayServiceScreen { get; set; }
        public bool Period { get; set; }
        public bool Button { get; set; }
        public bool ExtPWR { get; set; }
        public bool RstOK { get; set; }
        public bool IsSeaLevelPress { get; set; }
        public List<Channel> Channels { get; set; }

        // --- network data ---
        public LoraSensorRawMessage.SourceNetworkEnum SourceNetwork { get; set; }
        public int Sn { get; set; }
        public DateTime ArrivalUtcTime { get; set; }
        public string Data { get; set; }
        public int FramePort { get; set; }
        public int FrameCounter { get; set; }
        public string DeviceId { get; set; }
        public string DevEui { get; set; }
        public string JoinEui { get; set; }
        public string DevAddr { get; set; }
        public int UpLnkMsgRxCount { get; set; }
        public List<UplinkMessageRxMetadata> UplnkMsgRxList { get; set; }
        /// <summary>
        /// Sample time in UTC; TimeGWError is set when the best gateway's time was not usable.
        /// </summary>
        public DateTime Time { get; set; }
        public bool TimeGWError { get; set; }
        public int LoraBandwidth { get; set; }
        public int LoraSpreadFactor { get; set; }
        public string LoraCodingRate { get; set; }
        public string LoraFrequency { get; set; }

        /// <summary>
        /// A disabled channel carries only ChNum. Value is the measured value, the binary state
        /// (0/1) or, with Error, the error code 1..16.
        /// </summary>
        public class Channel
        {
            public byte ChNum { get; set; }
            public bool Enabled { get; set; }
            public bool A1 { get; set; }
            public bool A2 { get; set; }
            public bool Error { get; set; }
            public double Value { get; set; }
            public byte BinDesc0Index { get; set; }
            public byte BinDesc1Index { get; set; }
        }

        /// <summary>
        /// One gateway's reception of the uplink.
        /// </summary>
        public class UplinkMessageRxMetadata
        {
            public DateTime Time { get; set; }
            public int Rssi { get; set; }
            public double Snr { get; set; }
            public DateTime ReceivedAt { get; set; }
            public double? Latitude { get; set; }
            public double? Longitude { get; set; }
            public int? Altitude { get; set; }
            public string GatewayEui { get; set; }
            public bool ForwardedViaPacketbroker { get; set; }
            public string PacketbrokerForwarderTenantId { get; set; }
        }
    }
}
