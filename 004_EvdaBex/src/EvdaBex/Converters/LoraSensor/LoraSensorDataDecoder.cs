/*
 * Converts between a LoraSensorMessage and its compact binary uplink payload in both directions.
 * Decoding accepts base64, hex or raw bytes, reads a fixed 6-byte header and then one 2-byte
 * big-endian field per enabled channel, walking the channel specs that LoraSensorConsts.GetDevSpec
 * returns for the message Kind. The test encoder validates a message and writes the same layout in
 * the same spec order, so Decode can read its output. Analog values travel as signed 16-bit
 * integers scaled by the channel Koef, with the lowest 16 codes reserved for error numbers and
 * negative pressure marking sea-level pressure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvitia.Utils.ConvertUtils;
using CalleLia.Consts;
using EvdaBex.Model.Message;
using Common.NetStandard.Utils.DateTimeUtils;

namespace EvdaBex.Converters.LoraSensor
{
    /// <summary>
    /// Based on Evranix_MsgSpec_Melvitia_EN content - created on 12.4.2019.
    /// </summary>
    public static class LoraSensorDataDecoder
    {
        public static string EncodeForTestingPurpose(LoraSensorMessage msg)
        {
            return Convert.ToBase64String(
                EncodeToBytesForTestingPurpose(msg)
            );
        }

        /// <summary>
        /// Rejects any message whose fields do not fit the protocol bit widths or the device spec
        /// before writing a byte, then builds the header and appends channel data.
        /// </summary>
        public static byte[] EncodeToBytesForTestingPurpose(LoraSensorMessage msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException(nameof(msg));
            }

            if (msg.MsgUp != 1)
            {
                throw new NotSupportedException($"Unknown {nameof(msg.MsgUp)}: {msg.MsgUp}");
            }

            // Bit widths: FrmCnt has 3 bits, Bat 2, Kind 6 and NConf 7; larger values would spill
            // into neighbouring fields of the same byte.
            if (msg.FrmCnt > 7 || msg.Bat > 3 || msg.Kind > 63 || msg.NConf > 127)
            {
                throw new ArgumentException($"{nameof(msg.FrmCnt)}/{nameof(msg.Bat)}/{nameof(msg.Kind)}/{nameof(msg.NConf)} is out of its protocol bit range.");
            }

            if (msg.Channels == null ||msg.Channels.Any(ch => ch == null))
            {
                throw new ArgumentException($"{nameof(msg.Channels)} must not be null or contain null items.");
            }

            var devSpec = LoraSensorConsts.GetDevSpec(msg.Kind);
            // The header has 4 enable bits and two 4-bit alarm nibbles, so only channel numbers 1
            // to 4 can be expressed.
            if (msg.Channels.Any(ch => ch.ChNum < 1 || ch.ChNum > 4 || !devSpec.HasChannel(ch.ChNum)))
            {
                throw new ArgumentException($"{nameof(msg.Channels)} contains a channel unsupported by {nameof(msg.Kind)}.");
            }

            if (msg.Channels.GroupBy(ch => ch.ChNum).Any(group => group.Count() > 1))
            {
                throw new ArgumentException($"{nameof(msg.Channels)} contains duplicate {nameof(LoraSensorMessage.Channel.ChNum)}.");
            }

            if (msg.IsSeaLevelPress && !devSpec.HasPress)
            {
                throw new ArgumentException($"{nameof(msg.IsSeaLevelPress)} is not supported by {nameof(msg.Kind)}.");
            }

            Byte[] header = new Byte[6];
			// Byte 0 packs MsgUp into the upper 5 bits and FrmCnt into the lower 3; MsgUp 1 with
			// FrmCnt 5 gives 0b_0000_1101 = 13.
			header[0] = (Byte)((msg.MsgUp << 3) | msg.FrmCnt);
			header[1] = (Byte)(msg.OFFButtonEn ? (1 << 7) : 0);
			// Byte 2 holds Bat in bits 7-6 and Kind in bits 5-0; byte 3 stays zero here and gets
			// the alarm masks in the loop.
			header[2] = (Byte)((msg.Bat << 6) | msg.Kind);
			header[4] = (Byte)((msg.LastConfSource ? (1 << 7) : 0) | msg.NConf);
			header[5] = (Byte)((msg.RemoteDis ? (1 << 7) : 0)
				| (msg.AuditTrailMode ? (1 << 6) : 0)
				| (msg.RFPwrMax ? (1 << 5) : 0)
				| (msg.DisplayServiceScreen ? (1 << 4) : 0)
				| (msg.Period ? (1 << 3) : 0)
				| (msg.Button ? (1 << 2) : 0)
				| (msg.ExtPWR ? (1 << 1) : 0)
				| (msg.RstOK ? (1 << 0) : 0));
            // List copies the header now, so the masks built into header later are copied back at
            // the end.
            var output = new List<byte>(header);

            // Channels are written in spec order, not msg.Channels order, and only enabled ones
            // take bytes; DecodeMsgUp1 finds each value by counting enabled channels in the same
            // order.
            foreach (var chSpec in devSpec.ChSpecs)
            {
                var ch = msg.Channels.FirstOrDefault(item => item.ChNum == chSpec.ChNum);
                // A channel absent from msg.Channels is treated like a disabled one: no enable bit
                // and no data bytes.
                if (ch?.Enabled != true)
                {
                    continue;
                }

                // Channel n sets bit n-1 of byte 1; A1 uses bit n-1 and A2 bit n+3 of byte 3, so
                // channel 2 with both alarms gives byte 3 = 0b_0010_0010.
                header[1] |= (byte)(1 << (chSpec.ChNum - 1));
                if (ch.A1)
                {
                    header[3] |= (byte)(1 << (chSpec.ChNum - 1));
                } 
                if (ch.A2)
                {
                    header[3] |= (byte)(1 << (chSpec.ChNum - 1 + 4));//higher nibble 
                }

                if (double.IsNaN(ch.Value) || double.IsInfinity(ch.Value))
                {
                    throw new ArgumentException($"Channel {ch.ChNum}: {nameof(ch.Value)} must be finite.");
                }

                if (chSpec.IsBin)
                {
                    if (ch.Error)
                    {
                        throw new ArgumentException($"Channel {ch.ChNum}: binary input has no error encoding.");
                    }

                    if (ch.BinDesc0Index < 0
                        || ch.BinDesc0Index > 31
                        || ch.BinDesc1Index < 0
                        || ch.BinDesc1Index > 31)
                    {
                        throw new ArgumentException($"Channel {ch.ChNum}: binary description index must be "
                            + "0..31.");
                    }

                    // The first byte is BinDesc1Index; the second holds the state in bit 7 and
                    // BinDesc0Index in its low 5 bits, hence the 0..31 limit. Any Value above 0.5
                    // counts as on.
                    output.Add((byte)ch.BinDesc1Index);
                    output.Add((byte)((ch.Value > 0.5 ? (1 << 7) : 0) | ch.BinDesc0Index));
                }
                else
                {
                    double scaled;
                    if (ch.Error)
                    {
                        if (ch.Value < 1 || ch.Value > 16
                            || ch.Value != Math.Truncate(ch.Value))
                        {
                            throw new ArgumentException($"Channel {ch.ChNum}: error code must be an integer 1..16.");
                        }
                        // Error codes 1..16 map onto the 16 lowest short values, -32768 to -32753,
                        // which DecodeShortValue reads as errors; code 3 becomes -32766.
                        scaled = -32768 + ch.Value - 1;
                    }
                    else
                    {
                        if (chSpec.Koef <= 0)
                        {
                            throw new ArgumentException($"Channel {ch.ChNum}: invalid {nameof(chSpec.Koef)}.");
                        }
                        if (chSpec.IsPress)
                        {
                            if (ch.Value < 0 || (msg.IsSeaLevelPress && ch.Value == 0))
                            {
                                throw new ArgumentException($"Channel {ch.ChNum}: pressure must be nonnegative, "
                                    + "sea-level pressure must be positive.");
                            }
                        }
                        // Banker's rounding: Koef 10 and Value 21.25 give 212.5, rounded to 212,
                        // which decodes as 21.2.
                        scaled = Math.Round(ch.Value * chSpec.Koef, MidpointRounding.ToEven);
                        // The decoder takes the absolute value of a negative pressure and sets
                        // IsSeaLevelPress, so a value rounding to zero cannot carry the sign and
                        // is rejected.
                        if (chSpec.IsPress && msg.IsSeaLevelPress)//safe pre-encoding (abs)
                        {
                            scaled = -scaled;
                            if (scaled == 0)
                            {
                                throw new ArgumentException($"Channel {ch.ChNum}: sea-level pressure rounds to zero.");
                            }
                        }
                        // -32752 is the lowest measurement because the 16 codes below it belong to
                        // error codes.
                        if (scaled < -32752 || scaled > 32767)
                        {
                            throw new ArgumentException($"Channel {ch.ChNum}: measured value is out of the protocol range.");
                        }
                    }
                    // The checked cast throws rather than wraps; bytes go out big-endian, so -200
                    // becomes 0xFF, 0x38.
                    short be16 = checked((short)scaled);
                    output.Add((byte)((be16 >> 8) & 0xFF));
                    output.Add((byte)(be16 & 0xFF));
                }
            }
            output[1] = header[1];
            output[3] = header[3];
            
            return output.ToArray();
        }

        public static LoraSensorMessage DecodeFromHexString(string dataHexStr, out LoraSensorConsts.DevSpec devSpec)
        {
            return Decode(Hexa.StringToByteArray(dataHexStr, true), out devSpec);
        }

        public static LoraSensorMessage DecodeFromBase64(String dataBase64)
        {
            // Same as the overload below, with the device spec discarded.
            return DecodeFromBase64(dataBase64, out LoraSensorConsts.DevSpec devSpec);
        }

        public static LoraSensorMessage DecodeFromBase64(String dataBase64, out LoraSensorConsts.DevSpec devSpec)
        {
            if (dataBase64 == null)
                throw new Exception("Payload is null");

            return Decode(Convert.FromBase64String(dataBase64), out devSpec);
        }

        public static LoraSensorMessage Decode(byte[] data, out LoraSensorConsts.DevSpec devSpec)
        {
            if (data.Length < 6)
            {
                throw new Exception("Device sent incomplete data.");
            }

            // Only byte 0 is read here; its MsgUp value decides which layout parses the rest.
            var decMsg = new LoraSensorMessage()
            {
                MsgUp = (byte)(data[0] >> 3),
                FrmCnt =(byte)(data[0] & 0b_0000_0111),
                Channels = new List<LoraSensorMessage.Channel>()
            };

            if (decMsg.MsgUp == 1)
            {
                devSpec = DecodeMsgUp1(data, decMsg);
            }
            else
            {
                throw new NotSupportedException($"Unknown {nameof(decMsg.MsgUp)}: {decMsg.MsgUp}");
            }

            return decMsg;
        }

        /// <summary>
        /// Reads header bits from the same positions the encoder writes, then adds one channel per
        /// spec entry, enabled or not, so decMsg.Channels mirrors devSpec.ChSpecs in order.
        /// </summary>
        private static LoraSensorConsts.DevSpec DecodeMsgUp1(byte[] data, LoraSensorMessage decMsg)
        {
            decMsg.OFFButtonEn = (data[1] & 0b_1000_0000) != 0;
            decMsg.Bat = (byte)(data[2] >> 6);
            decMsg.Kind = (byte)(data[2] & 0b_0011_1111);
            decMsg.LastConfSource = (data[4] & 0b_1000_0000) != 0;
            decMsg.NConf = (byte)(data[4] & 0b_0111_1111);
            decMsg.RemoteDis = (data[5] & 0b_1000_0000) != 0;
            decMsg.AuditTrailMode = (data[5] & 0b_0100_0000) != 0;
            decMsg.RFPwrMax = (data[5] & 0b_0010_0000) != 0;
            decMsg.DisplayServiceScreen = (data[5] & 0b_0001_0000) != 0;
            decMsg.Period = (data[5] & 0b_0000_1000) != 0;
            decMsg.Button = (data[5] & 0b_0000_0100) != 0;
            decMsg.ExtPWR = (data[5] & 0b_0000_0010) != 0;
            decMsg.RstOK = (data[5] & 0b_0000_0001) != 0;
            // Reset here and set to true only when a pressure channel below decodes negative.
            decMsg.IsSeaLevelPress = false;

            // Counts enabled channels only, since disabled channels take no payload bytes.
            int i = 0;
            var devSpec = LoraSensorConsts.GetDevSpec(decMsg.Kind);

            foreach (var chSpec in devSpec.ChSpecs)
            {
                byte chNum = chSpec.ChNum;
                bool enabled = (data[1] & (1 << (chNum-1))) != 0;
                LoraSensorMessage.Channel ch;
                if (!enabled)
                {
                    // A disabled channel keeps just its number and default values.
                    ch = new LoraSensorMessage.Channel() { ChNum = chNum };
                }
                else //enabled=1
                {
                    ch = new LoraSensorMessage.Channel()
                    {
                        ChNum = chNum,
                        Enabled = true,
                        A1 = (data[3] & (1 << (chNum-1))) != 0,
                        A2 = (data[3] & (1 << (chNum-1+4))) != 0
                    };

                    // With spec channels 1, 2, 3 and only 1 and 3 enabled, channel 1 reads bytes
                    // 6-7 and channel 3 bytes 8-9; bytes after the last enabled channel are
                    // ignored.
                    int chDataOffset = 6 + i * 2;

                    if (chDataOffset > (data.Length - 2))
                    {
                        throw new Exception("Device sent incomplete data according to enabled channels.");
                    }

                    if (chSpec.IsBin)
                    {
                        bool onState = (data[chDataOffset + 1] & 0b_1000_0000) != 0;
                        ch.Value = onState ? 1 : 0;
                        ch.Error = false;
                        // The 5-bit mask keeps indices in 0..31; bits 5 and 6 of each byte are not
                        // read.
                        ch.BinDesc0Index = (byte)(data[chDataOffset + 1] & 0b_011111);
                        ch.BinDesc1Index = (byte)(data[chDataOffset + 0] & 0b_011111);
                    }
                    else //analog
                    {
                        DecodeShortValue(data, chDataOffset, ch, chSpec.Koef);

                        // A negative non-error pressure is the sea-level marker, so the sign is
                        // dropped and the flag is raised for the whole message.
                        if (!ch.Error 
                            && chSpec.QuantityEnum == LoraSensorConsts.QuantityEnum.Pressure
                            && ch.Value < 0)
                        {
                            ch.Value = Math.Abs(ch.Value);
                            decMsg.IsSeaLevelPress = true;
                        }
                    }

                    i++;
                }
                decMsg.Channels.Add(ch);
            }

            return devSpec;
        }

        /// <summary>
        /// Reads two bytes as a big-endian signed 16-bit value. -32768 to -32753 become error codes
        /// 1..16, e.g. -32766 gives 3; other values are divided by koef, so 0xFF 0x38 with koef 10
        /// gives -200 / 10 = -20.
        /// </summary>
        private static void DecodeShortValue(byte[] data, int chDataOffset, LoraSensorMessage.Channel decMsgCh, int koef)
        {
            short scaledVal = (short)((data[chDataOffset] << 8) | data[chDataOffset + 1]);

            decMsgCh.Error = (scaledVal < -32752);
            if (decMsgCh.Error)
            {
                decMsgCh.Value = (scaledVal - (-32768)) + 1;
            }
            else
            {
                decMsgCh.Value = (double)scaledVal / koef;
            }
        }

    }
}
