/*
 * Holds a LoRa uplink as it arrived and the typed shape of the TTN v3 JSON inside it. The raw
 * message keeps the whole JSON text in Data, and the TTN classes mirror that JSON's field names
 * exactly, snake_case included, so a renamed property no longer matches its field. The
 * device-id-only base class lets the device be read without the uplink part.
 */
using System;
using System.Collections.Generic;

namespace EvdaBex.Model.RawMessage
{
    /// <summary>
    /// An uplink as it arrived: Data is the network server's whole JSON message.
    /// </summary>
    public class LoraSensorRawMessage
    {
        /// <summary>
        /// TTN is the only member; LoraSensorMessage.SourceNetwork uses this same enum type.
        /// </summary>
        public enum SourceNetworkEnum
        {
            TTN
        }

        /// <summary>
        /// Kept as unparsed text; nothing in this class reads it.
        /// </summary>
        public string Data { get; set; }
        public DateTime ArrivalUtcDt { get; set; }
    }

    /// <summary>
    /// The part of a TTN v3 uplink message that names the device.
    /// </summary>
    public class LoraSensorTTNRawMessageDeviceIdOnly
    {
        /// <summary>
        /// A reference type, so it stays null when no device object was set.
        /// </summary>
        public EndDeviceIds end_device_ids { get; set; }

        public class EndDeviceIds
        {
            /// <summary>
            /// All four ids are kept as the text the JSON carries; nothing here converts them.
            /// </summary>
            public string device_id { get; set; }
            public string dev_eui { get; set; }
            public string join_eui { get; set; }
            public string dev_addr { get; set; }
        }
    }

    /// <summary>
    /// The fields of a TTN v3 uplink message (JSON, snake_case) that the decoder reads.
    /// </summary>
    public class LoraSensorTTNRawMessage : LoraSensorTTNRawMessageDeviceIdOnly
    {
        /// <summary>
        /// The message-level time; uplink_message carries a separate received_at of its own.
        /// </summary>
        public DateTimeOffset received_at { get; set; }
        public UplinkMessage uplink_message { get; set; }

        public class UplinkMessage
        {
            public int f_port { get; set; }
            public int f_cnt { get; set; }
            public string frm_payload { get; set; }
            /// <summary>
            /// Each entry describes one reception of the same uplink.
            /// </summary>
            public List<RxMetadata> rx_metadata { get; set; }
            public Settings settings { get; set; }
            public DateTimeOffset received_at { get; set; }
        }

        public class RxMetadata
        {
            public GatewayIds gateway_ids { get; set; }
            public PacketBroker packet_broker { get; set; }
            public DateTimeOffset time { get; set; }
            /// <summary>
            /// A double here, while LoraSensorMessage.UplinkMessageRxMetadata.Rssi is an int, so
            /// copying it needs a conversion.
            /// </summary>
            public double rssi { get; set; }
            public double snr { get; set; }
            /// <summary>
            /// A class, so it stays null when no location was set; its altitude is a double, unlike
            /// the int? Altitude in LoraSensorMessage.
            /// </summary>
            public Location location { get; set; }
            public DateTimeOffset received_at { get; set; }
        }

        public class GatewayIds
        {
            public string eui { get; set; }
        }

        public class PacketBroker
        {
            public string forwarder_tenant_id { get; set; }
            public string forwarder_gateway_eui { get; set; }
        }

        public class Location
        {
            public double latitude { get; set; }
            public double longitude { get; set; }
            public double altitude { get; set; }
        }

        public class Settings
        {
            public DataRate data_rate { get; set; }
            /// <summary>
            /// Kept as a string, matching LoraSensorMessage.LoraFrequency.
            /// </summary>
            public string frequency { get; set; }
        }

        public class DataRate
        {
            public Lora lora { get; set; }
        }

        public class Lora
        {
            public int bandwidth { get; set; }
            public int spreading_factor { get; set; }
            public string coding_rate { get; set; }
        }
    }
}
