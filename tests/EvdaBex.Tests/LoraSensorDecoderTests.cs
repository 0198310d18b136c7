/*
 * Tests the LoRa sensor payload codec and the TTN uplink decoder in both directions. A sample
 * message is encoded with the test-only encoder, put into a TTN uplink JSON as base64, and decoded
 * back into a message and its device spec. The round-trip test compares every header flag and each
 * channel, then reads raw bytes to fix the wire layout of error codes, sea-level pressure and
 * binary channels. The refusal test lists the inputs that the decoders and the encoder reject, and
 * the exception each one raises.
 */
using CalleLia.Consts;
using EvdaBex.Converters.LoraSensor;
using EvdaBex.Model.Message;
using EvdaBex.Model.RawMessage;

namespace EvdaBex.Tests;

public class LoraSensorDecoderTests
{
    /// <summary>
    /// A Kind 3 sample with three enabled channels. On channel 2, Error is set, so its Value 3 is
    /// an error code and not a reading. The seaLevel switch sets only IsSeaLevelPress, so the same
    /// channels can be encoded both ways.
    /// </summary>
    private static LoraSensorMessage Sample(bool seaLevel = false) => new()
    {
        MsgUp = 1, FrmCnt = 5, Bat = 2, Kind = 3, NConf = 100,
        OFFButtonEn = true, LastConfSource = true, RemoteDis = true, AuditTrailMode = false, RFPwrMax = true,
        DisplayServiceScreen = false, Period = true, Button = false, ExtPWR = true, RstOK = true, IsSeaLevelPress = seaLevel,
        Channels =
        [
            new() { ChNum = 1, Enabled = true, A1 = true, Value = 21.4 },
            new() { ChNum = 2, Enabled = true, A2 = true, Error = true, Value = 3 },
            new() { ChNum = 3, Enabled = true, Value = 1013.2 },
        ]
    };

    /// <summary>
    /// In a $$ raw string, double braces mark the interpolations and single braces stay JSON.
    /// gwTime is inserted without quotes, so callers pass a whole JSON value, quotes included, and
    /// all four reports share it. The reports differ on purpose: two direct gateways with different
    /// signal levels, one forwarded by the packet broker, and one whose gateway_ids holds only an
    /// eui.
    /// </summary>
    private static string TtnUplink(string payloadBase64, string gwTime) => $$"""
        {
          "end_device_ids": { "device_id": "lorasensor-64610120", "dev_eui": "70B3D57ED0000001", "join_eui": "0000000000000000", "dev_addr": "260B1234" },
          "received_at": "2024-05-06T07:08:12.5Z",
          "uplink_message": {
            "f_port": 2, "f_cnt": 1234, "frm_payload": "{{payloadBase64}}",
            "rx_metadata": [
              { "gateway_ids": { "gateway_id": "gw-a", "eui": "AA00000000000001" }, "time": {{gwTime}}, "rssi": -110, "snr": -3.5, "received_at": "2024-05-06T07:08:11Z" },
              { "gateway_ids": { "gateway_id": "gw-b", "eui": "AA00000000000002" }, "time": {{gwTime}}, "rssi": -90, "snr": 7.25, "received_at": "2024-05-06T07:08:10.1Z",
                "location": { "latitude": 50.1, "longitude": 14.4, "altitude": 250.7 } },
              { "packet_broker": { "forwarder_tenant_id": "tenant-x", "forwarder_gateway_eui": "BB00000000000003" }, "time": {{gwTime}}, "rssi": -100, "snr": 1, "received_at": "2024-05-06T07:08:11Z" },
              { "gateway_ids": { "eui": "AA00000000000004" }, "time": {{gwTime}}, "rssi": -120, "snr": -10, "received_at": "2024-05-06T07:08:11Z" }
            ],
            "settings": { "data_rate": { "lora": { "bandwidth": 125000, "spreading_factor": 9, "coding_rate": "4/5" } }, "frequency": "868100000" },
            "received_at": "2024-05-06T07:08:12Z"
          }
        }
        """;

    [Fact]
    public void DecodesTtnUplink()
    {
        var raw = new LoraSensorRawMessage
        {
            Data = TtnUplink(LoraSensorDataDecoder.EncodeForTestingPurpose(Sample()), "\"2024-05-06T07:08:10Z\""),
            ArrivalUtcDt = new DateTime(2024, 5, 6, 7, 8, 13, DateTimeKind.Utc)
        };

        var msg = LoraSensorTTNMessageDecoder.Decode(raw, out var devSpec);

        Assert.Equal(3, devSpec.Kind);
        Assert.Equal(64610120, msg.Sn);
        Assert.Equal(LoraSensorRawMessage.SourceNetworkEnum.TTN, msg.SourceNetwork);
        // The arrival time differs from every received_at in the JSON, so equality shows it is
        // copied from the raw message.
        Assert.Equal(raw.ArrivalUtcDt, msg.ArrivalUtcTime);
        Assert.Equal(21.4, msg.Channels[0].Value);
        Assert.True(msg.Channels[1].Error);
        // These come from f_port, f_cnt and end_device_ids, not from the payload, which carries
        // FrmCnt 5.
        Assert.Equal((2, 1234, "70B3D57ED0000001", "260B1234"), (msg.FramePort, msg.FrameCounter, msg.DevEui, msg.DevAddr));
        // All four reports are counted, but the list holds three of them; the report left out is
        // the weakest one (RSSI -120).
        Assert.Equal(4, msg.UpLnkMsgRxCount);
        // The list is ordered best first. RSSI (-90, -100, -110) and SNR (7.25, 1, -3.5) both fall
        // in this order. The forwarded entry takes its GatewayEui from forwarder_gateway_eui.
        Assert.Equal(new[] { "AA00000000000002", "BB00000000000003", "AA00000000000001" }, msg.UplnkMsgRxList.Select(x => x.GatewayEui));
        Assert.True(msg.UplnkMsgRxList[1].ForwardedViaPacketbroker);
        Assert.Equal("tenant-x", msg.UplnkMsgRxList[1].PacketbrokerForwarderTenantId);
        // Altitude 250.7 comes back as 250, so the fraction is dropped rather than rounded.
        Assert.Equal((50.1, 250, -90), (msg.UplnkMsgRxList[0].Latitude, msg.UplnkMsgRxList[0].Altitude, msg.UplnkMsgRxList[0].Rssi));
        // The sample time is the gateways' time value, not any received_at field and not the
        // arrival time.
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 10, DateTimeKind.Utc), msg.Time);
        Assert.False(msg.TimeGWError);
        Assert.Equal((125000, 9, "4/5", "868100000"), (msg.LoraBandwidth, msg.LoraSpreadFactor, msg.LoraCodingRate, msg.LoraFrequency));
    }

    [Fact]
    public void SampleTimeFallsBackWhenGatewayTimeIsNotStoreSafe()
    {
        var json = TtnUplink(LoraSensorDataDecoder.EncodeForTestingPurpose(Sample()), "\"0001-01-01T00:00:00Z\"");
        // This overload takes the deserialized TTN message and the arrival time directly. The
        // gateway time here is DateTime.MinValue, which the decoder flags as an error.
        var msg = LoraSensorTTNMessageDecoder.Decode(Newtonsoft.Json.JsonConvert.DeserializeObject<LoraSensorTTNRawMessage>(json)!, DateTime.UtcNow, out _);

        Assert.True(msg.TimeGWError);
        // The best gateway's received_at is next in the chain.
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 10, 100, DateTimeKind.Utc), msg.Time);
    }

    [Fact]
    public void EncodeForTestingRoundTripsEveryField()
    {
        var sample = Sample();
        // The encoder yields base64, so this single line encodes, converts to base64 and decodes
        // again.
        var decoded = LoraSensorDataDecoder.DecodeFromBase64(LoraSensorDataDecoder.EncodeForTestingPurpose(sample));
        Assert.Equal(
            (sample.MsgUp, sample.FrmCnt, sample.Bat, sample.Kind, sample.NConf, sample.OFFButtonEn, sample.LastConfSource, sample.RemoteDis,
             sample.AuditTrailMode, sample.RFPwrMax, sample.DisplayServiceScreen, sample.Period, sample.Button, sample.ExtPWR, sample.RstOK),
            (decoded.MsgUp, decoded.FrmCnt, decoded.Bat, decoded.Kind, decoded.NConf, decoded.OFFButtonEn, decoded.LastConfSource, decoded.RemoteDis,
             decoded.AuditTrailMode, decoded.RFPwrMax, decoded.DisplayServiceScreen, decoded.Period, decoded.Button, decoded.ExtPWR, decoded.RstOK));
        Assert.Equal(sample.Channels.Select(c => (c.ChNum, c.Enabled, c.A1, c.A2, c.Error, c.Value)),
            decoded.Channels.Select(c => (c.ChNum, c.Enabled, c.A1, c.A2, c.Error, c.Value)));

        // Error codes 1..16 sit at -32768..-32753.
        foreach (var code in new[] { 1, 16 })
        {
            // A Kind 1 message with only channel 1 is a six-byte header plus one two-byte slot, so
            // the code lands big-endian in bytes 6 and 7.
            var m = new LoraSensorMessage { MsgUp = 1, Kind = 1, Channels = [new() { ChNum = 1, Enabled = true, Error = true, Value = code }] };
            var bytes = LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(m);
            // For code 16 this is -32768 + 16 - 1 = -32753; for code 1 the slot holds -32768.
            Assert.Equal(-32768 + code - 1, (short)((bytes[6] << 8) | bytes[7]));
            Assert.Equal(code, LoraSensorDataDecoder.Decode(bytes, out _).Channels[0].Value);
        }

        // Sea-level pressure travels as a negative raw value.
        var sea = LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(Sample(seaLevel: true));
        // Channel 3 fills the third slot after the header, bytes 10 and 11. The value 1013.2 is
        // scaled by ten and its sign flipped, giving -10132.
        Assert.Equal(-10132, (short)((sea[10] << 8) | sea[11]));
        var seaDecoded = LoraSensorDataDecoder.Decode(sea, out _);
        Assert.True(seaDecoded.IsSeaLevelPress);
        Assert.Equal(1013.2, seaDecoded.Channels[2].Value);

        // Binary channels keep their state and description indexes; a disabled channel takes no slot.
        var bin = new LoraSensorMessage { MsgUp = 1, Kind = 5, Channels =
            [new() { ChNum = 1 }, new() { ChNum = 4, Enabled = true, Value = 1, A1 = true, BinDesc0Index = 7, BinDesc1Index = 31 }] };
        var binBytes = LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(bin);
        // The length is 8: six header bytes plus one slot for channel 4, because the disabled
        // channel 1 adds none.
        Assert.Equal(8, binBytes.Length);
        var binDecoded = LoraSensorDataDecoder.Decode(binBytes, out _).Channels[1];
        Assert.Equal((4, true, 1.0, (byte)7, (byte)31), (binDecoded.ChNum, binDecoded.A1, binDecoded.Value, binDecoded.BinDesc0Index, binDecoded.BinDesc1Index));
    }

    [Fact]
    public void DecodesBase64AndHexAlike()
    {
        var bytes = LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(Sample());
        var hex = string.Join(" ", bytes.Select(b => b.ToString("x2")));
        var fromHex = LoraSensorDataDecoder.DecodeFromHexString(hex, out var spec);
        var fromBase64 = LoraSensorDataDecoder.DecodeFromBase64(Convert.ToBase64String(bytes));
        Assert.Equal(fromBase64.Channels.Select(c => c.Value), fromHex.Channels.Select(c => c.Value));
        Assert.True(spec.HasPress);
    }

    [Fact]
    public void RefusesWhatTheDecoderRefuses()
    {
        // Input shorter than the six-byte header fails with a plain Exception carrying this exact
        // message.
        Assert.Equal("Device sent incomplete data.", Assert.Throws<Exception>(() => LoraSensorDataDecoder.Decode(new byte[5], out _)).Message);
        // A complete header with 2 << 3 in the first byte is refused as unsupported, like MsgUp 2
        // in the encoder case at the end.
        Assert.Throws<NotSupportedException>(() => LoraSensorDataDecoder.Decode(new byte[] { 2 << 3, 0, 1, 0, 0, 0 }, out _));
        Assert.Throws<NotSupportedException>(() => LoraSensorConsts.GetDevSpec(63));
        // Channel 1 enabled but its two bytes missing.
        Assert.Equal("Device sent incomplete data according to enabled channels.",
            Assert.Throws<Exception>(() => LoraSensorDataDecoder.Decode(new byte[] { 1 << 3, 1, 1, 0, 0, 0, 0 }, out _)).Message);
        Assert.Throws<Exception>(() => LoraSensorDataDecoder.DecodeFromBase64(null));

        // The refused ids are: a null id, too few digits, a long tail after eight digits, and a
        // wrong prefix.
        foreach (var id in new[] { null, "lorasensor-123", "lorasensor-12345678-" + new string('x', 20), "otherprefix-12345678" })
        {
            var raw = new LoraSensorTTNRawMessageDeviceIdOnly { end_device_ids = new() { device_id = id } };
            var ex = Assert.Throws<Exception>(() => LoraSensorTTNMessageDecoder.DecodeMelvitiaSN(raw));
            Assert.StartsWith("LoraSensorTTNMessageDecoder.DecodeMelvitiaSN: ", ex.Message);
        }
        // Eight digits followed by a short non-digit tail are accepted; the tail is ignored.
        Assert.Equal(12345678, LoraSensorTTNMessageDecoder.DecodeMelvitiaSN(new() { end_device_ids = new() { device_id = "lorasensor-12345678abc" } }));

        // The encoder refuses, in order: frame counter 8, channel 2 on Kind 1, value 4000, error
        // code 17, and the sea-level flag with no channels. MsgUp 2 is refused as unsupported
        // rather than invalid.
        Assert.Throws<ArgumentException>(() => LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(new LoraSensorMessage { MsgUp = 1, FrmCnt = 8, Kind = 1, Channels = [] }));
        Assert.Throws<ArgumentException>(() => LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(new LoraSensorMessage { MsgUp = 1, Kind = 1, Channels = [new() { ChNum = 2, Enabled = true }] }));
        Assert.Throws<ArgumentException>(() => LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(new LoraSensorMessage { MsgUp = 1, Kind = 1, Channels = [new() { ChNum = 1, Enabled = true, Value = 4000 }] }));
        Assert.Throws<ArgumentException>(() => LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(new LoraSensorMessage { MsgUp = 1, Kind = 1, Channels = [new() { ChNum = 1, Enabled = true, Error = true, Value = 17 }] }));
        Assert.Throws<ArgumentException>(() => LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(new LoraSensorMessage { MsgUp = 1, Kind = 1, IsSeaLevelPress = true, Channels = [] }));
        Assert.Throws<NotSupportedException>(() => LoraSensorDataDecoder.EncodeToBytesForTestingPurpose(new LoraSensorMessage { MsgUp = 2, Channels = [] }));
    }
}
