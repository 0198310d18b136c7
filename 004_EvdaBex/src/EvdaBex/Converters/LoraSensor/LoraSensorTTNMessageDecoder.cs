/*
 * Turns a TTN uplink JSON message into a LoraSensorMessage: the base64 frame payload goes to
 * LoraSensorDataDecoder, the serial number comes from an 8-digit device id, and TTN network and
 * radio data are copied alongside. Of the receiving gateways, the three with the highest SNR are
 * kept. The message time comes from the best one or, failing that, from the first accepted
 * timestamp among other candidates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Melvitia.Utils.ConvertUtils;
using CalleLia.Consts;
using System.Text.RegularExpressions;
using EvdaBex.Model.RawMessage;
using EvdaBex.Model.Message;
using Common.NetStandard.Utils.DateTimeUtils;

namespace EvdaBex.Converters.LoraSensor
{
    /// <summary>
    /// Based on Evranix_MsgSpec_Melvitia_EN content - created on 12.4.2019.
    /// </summary>
    public static class LoraSensorTTNMessageDecoder
    {
        public static readonly string DEVID_PREFIX_WITH_DASH = "lorasensor-";
        public const string DEVID_PREFIX = "lorasensor";

        /// <summary>
        /// Static initialisers run in declaration order, so this and the pattern below must stay
        /// after DEVID_PREFIX_WITH_DASH or they would read null.
        /// </summary>
        static readonly int DEVID_PREFIX_LEN = DEVID_PREFIX_WITH_DASH.Length;

        /// <summary>
        /// Anchored only at the start, so any text may follow the 8 digits; the 36-character limit
        /// in DecodeDeviceIdWithPatternCheck bounds the rest.
        /// </summary>
        static readonly string DEVID_REGEX_PATTERN = "^" + DEVID_PREFIX_WITH_DASH + "[0-9]{8}"; //example: lorasensor-64610120


        public static int DecodeMelvitiaSN(LoraSensorTTNRawMessageDeviceIdOnly rawDevId)
        {
            try
            {
                // Takes the 8 digits right after the prefix, so lorasensor-64610120 gives
                // 64610120.
                return Convert.ToInt32(
                    DecodeDeviceIdWithPatternCheck(rawDevId).Substring(DEVID_PREFIX_LEN, 8)
                    );
            }
            catch (Exception ex)
            {
                // Rewraps any failure with the class and method name; only the message text is
                // carried over.
                throw new Exception($"{nameof(LoraSensorTTNMessageDecoder)}.{nameof(DecodeMelvitiaSN)}: {ex.Message}");
            }
        }

        public static string DecodeDeviceIdWithPatternCheck(LoraSensorTTNRawMessageDeviceIdOnly rawDevId)
        {
            try
            {
                var ret = rawDevId?.end_device_ids?.device_id;
                if (String.IsNullOrEmpty(ret))
                {
                    throw new Exception("Ivalid raw message format (1)");
                }
                if (ret.Length > 36)
                {
                    throw new Exception("Ivalid raw message format (2)");
                }

                if (!Regex.IsMatch(ret, DEVID_REGEX_PATTERN))
                {
                    throw new Exception("Ivalid raw message format (3)");
                }

                return ret;
            }
            catch (Exception ex)
            {
                throw new Exception($"{nameof(LoraSensorTTNMessageDecoder)}.{nameof(DecodeDeviceIdWithPatternCheck)}: {ex.Message}");
            }
        }

        public static LoraSensorMessage Decode(LoraSensorRawMessage rawMsg, out LoraSensorConsts.DevSpec devSpec)
        {
            if (rawMsg?.Data == null) throw new ArgumentNullException(nameof(rawMsg.Data));

            return Decode(Newtonsoft.Json.JsonConvert.DeserializeObject<LoraSensorTTNRawMessage>(rawMsg.Data), rawMsg.ArrivalUtcDt, out devSpec);
        }

        public static LoraSensorMessage Decode(LoraSensorTTNRawMessage msg, DateTime arrivalUtcDt, out LoraSensorConsts.DevSpec devSpec)
        {
            // The payload is decoded first, so a missing frm_payload fails in DecodeFromBase64
            // before any TTN fields are read.
            var decMsg = LoraSensorDataDecoder.DecodeFromBase64(msg.uplink_message?.frm_payload, out devSpec);
            decMsg.SourceNetwork = LoraSensorRawMessage.SourceNetworkEnum.TTN;
            decMsg.Sn = DecodeMelvitiaSN(msg);
            decMsg.ArrivalUtcTime = arrivalUtcDt;

            //--TTN ext data--
            decMsg.Data = msg.uplink_message.frm_payload; 
            decMsg.FramePort = msg.uplink_message.f_port;
            decMsg.FrameCounter = msg.uplink_message.f_cnt;
            decMsg.DeviceId = msg.end_device_ids.device_id;
            decMsg.DevEui = msg.end_device_ids.dev_eui;
            decMsg.JoinEui = msg.end_device_ids.join_eui;
            decMsg.DevAddr = msg.end_device_ids.dev_addr;

            // At least one gateway record is required because the sample time starts from the
            // first kept record.
            if(msg.uplink_message?.rx_metadata == null || msg.uplink_message.rx_metadata.Count == 0){
                throw new Exception("msg.uplink_message.rx_metadata is null or empty");
            }
            // The count covers every receiving gateway, while the list keeps at most three, sorted
            // by descending SNR.
            decMsg.UpLnkMsgRxCount = msg.uplink_message.rx_metadata.Count;
            decMsg.UplnkMsgRxList = new List<LoraSensorMessage.UplinkMessageRxMetadata>();
            foreach (var metadataItem in msg.uplink_message.rx_metadata.OrderByDescending(x => x.snr).Take(3))
            {
                var rxmDecMsg = new LoraSensorMessage.UplinkMessageRxMetadata();
                rxmDecMsg.Time = metadataItem.time.UtcDateTime;
                // The cast truncates any fractional RSSI toward zero.
                rxmDecMsg.Rssi = (int)metadataItem.rssi;
                rxmDecMsg.Snr = metadataItem.snr;
                rxmDecMsg.ReceivedAt = metadataItem.received_at.UtcDateTime;
                rxmDecMsg.Latitude = metadataItem.location?.latitude;
                rxmDecMsg.Longitude = metadataItem.location?.longitude;
                rxmDecMsg.Altitude = (int?)metadataItem.location?.altitude;
                // Packets forwarded through Packet Broker report the forwarding gateway EUI and
                // tenant instead of a local gateway id.
                if (metadataItem.packet_broker == null)
                {
                    rxmDecMsg.GatewayEui = metadataItem.gateway_ids.eui;
                }
                else
                {
                    rxmDecMsg.GatewayEui = metadataItem.packet_broker.forwarder_gateway_eui;
                    rxmDecMsg.ForwardedViaPacketbroker = true;
                    rxmDecMsg.PacketbrokerForwarderTenantId = metadataItem.packet_broker.forwarder_tenant_id;
                }

                decMsg.UplnkMsgRxList.Add(rxmDecMsg);
            }

            // The top-SNR gateway's time is used when AzTabsDateTimeHelper.IsStoreSafe accepts it.
            if (AzTabsDateTimeHelper.IsStoreSafe(
                decMsg.UplnkMsgRxList[0].Time)) //expect UplnkMsgRxList[0] to be better
            {
                decMsg.Time = decMsg.UplnkMsgRxList[0].Time;
            }
            else
            {
                decMsg.TimeGWError = true;
                // Fallback candidates in order: each kept gateway's Time and ReceivedAt, then the
                // uplink's and finally the message's received_at; the first accepted one wins.
                IEnumerable<DateTime> IterateTimes()
                {
                    foreach (var ul in decMsg.UplnkMsgRxList) 
                    {
                        yield return ul.Time;
                        yield return ul.ReceivedAt;
                    }
                    yield return msg.uplink_message.received_at.UtcDateTime;
                    yield return msg.received_at.UtcDateTime;
                }
                decMsg.Time =
                    IterateTimes()
                        .Where(x => AzTabsDateTimeHelper.IsStoreSafe(x))
                        .FirstOrDefault();
                // FirstOrDefault yields default(DateTime) when no candidate is accepted, which
                // counts as failure.
                if (decMsg.Time == default(DateTime)) 
                {
                    throw new Exception(
                        $"{nameof(LoraSensorTTNMessageDecoder)}.{nameof(Decode)}: Unable to evalutate sample time.");
                }
            }

            //--TTN LORA data--
            decMsg.LoraBandwidth = msg.uplink_message.settings.data_rate.lora.bandwidth;
            // Radio settings are read without null checks, so a message lacking
            // settings.data_rate.lora throws a NullReferenceException here.
            decMsg.LoraSpreadFactor = msg.uplink_message.settings.data_rate.lora.spreading_factor;
            decMsg.LoraCodingRate = msg.uplink_message.settings.data_rate.lora.coding_rate;
            decMsg.LoraFrequency = msg.uplink_message.settings.frequency;

            return decMsg;
        }

    }
}
