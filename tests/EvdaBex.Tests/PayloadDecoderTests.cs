/*
 * Tests the parsers for the other upload formats: SOAP XML bodies that become per-family
 * verifiers, JSON objects whose JsonType selects a decoder, and JSON arrays of logger samples.
 * Helpers build the SOAP envelope and its channel fragments, and a theory table pairs each SOAP
 * method with the verifier type it must produce. Each parser has a refusal test that separates
 * invalid content, unknown methods, and text that is not XML or JSON.
 */
using System.Text;
using System.Xml;
using DataProcCommon.Converters.Common;
using DataProcCommon.Converters.ULogger;
using DataProcCommon.Model.Message;
using EvdaBex.Converters.WebSensor2;
using EvdaBex.Converters.WifiSensor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.Converters;
using WebSensorParserNetStd.SoapModel;

namespace EvdaBex.Tests;

public class PayloadDecoderTests
{
    /// <summary>
    /// The method name becomes the body element and the serial number is fixed. Channel fragments
    /// are pasted in as given, so passing none yields a body with no channels.
    /// </summary>
    internal static string Soap(string method, string device, params string[] channels) => $"""
        <?xml version="1.0" encoding="ISO-8859-1"?>
        <soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">
          <soap:Body>
            <{method} xmlns="http://tempuri.org/">
              <SerialNumber>17912345</SerialNumber>
              <DeviceName>{device}</DeviceName>
              {string.Concat(channels)}
            </{method}>
          </soap:Body>
        </soap:Envelope>
        """;

    internal static string Analog(int nr, string quantity, string value, string alarm1 = "0") =>
        $"<Channel><Number>{nr}</Number><Quantity>{quantity}</Quantity><Unit>u</Unit><Value>{value}</Value><Alarm1>{alarm1}</Alarm1><Alarm2>0</Alarm2></Channel>";

    /// <summary>
    /// A binary fragment has a State in place of a Value; it tests which families accept binary
    /// inputs.
    /// </summary>
    private static string Binary(int nr, string state) =>
        $"<Channel><Number>{nr}</Number><Quantity>Binary</Quantity><State>{state}</State><Alarm1>1</Alarm1></Channel>";

    // One method for each rule of the verifiers: a plain analog family, a required CO2 channel, binary
    // channels allowed, a binary channel required, any device name.
    public static TheoryData<string, string, string, Type> Methods => new()
    {
        { "InsertP8xxxData", "P8001", Analog(1, "Temperature", "20"), typeof(P8xxxVerifier) },
        { "InsertHxCO2Data", "H0002", Analog(1, "CO2", "800"), typeof(HxxxxCO2Verifier) },
        { "InsertMSxData", "MS1", Analog(1, "Voltage", "1.2") + Binary(2, "1"), typeof(MSxVerifier) },
        { "InsertP8xxxBinInData", "P8002", Analog(1, "Temperature", "20") + Binary(2, "0"), typeof(P8xxxBinInVerifier) },
        { "Insert3rdPtyDevData", "ACME 1", Analog(1, "Flow", "3.5"), typeof(_3rdPtyDevVerifier) },
    };

    [Theory]
    [MemberData(nameof(Methods))]
    public void SoapBodyParsesIntoItsVerifier(string method, string device, string channels, Type verifierType)
    {
        // The method is passed by ref: CheckSnap is only a starting value, and the parser
        // overwrites it with the method found in the body.
        var m = SoapMethodEnum.CheckSnap;
        var verifier = (SoapVerifier)WebSensorXmlConverter.Parse(Soap(method, device, channels), ref m);

        Assert.Equal(method, m.ToString());
        Assert.IsType(verifierType, verifier);
        Assert.Equal(17912345, verifier.SerialNumber);
        Assert.Equal(device, verifier.DeviceName);
        // Every table row starts with channel 1 as an analog channel with a Value.
        Assert.Equal(1, verifier.Channels[0].Number);
        Assert.NotNull(verifier.Channels[0].Value);
    }

    [Fact]
    public void SoapRefusals()
    {
        var m = SoapMethodEnum.CheckSnap;
        // Family mismatches: a P8xxx device sent as Hxxxx, a binary channel to an analog family, no CO2 channel, too many channels.
        Assert.Throws<InvalidDataException>(() => WebSensorXmlConverter.Parse(Soap("InsertTxData", "P8001", Analog(1, "T", "1")), ref m));
        Assert.Throws<InvalidDataException>(() => WebSensorXmlConverter.Parse(Soap("InsertP8xxxData", "P8001", Binary(1, "1")), ref m));
        Assert.Throws<InvalidDataException>(() => WebSensorXmlConverter.Parse(Soap("InsertHxCO2Data", "H0002", Analog(1, "Temperature", "20")), ref m));
        // Three channels is more than the P2520 method accepts.
        Assert.Throws<InvalidDataException>(() => WebSensorXmlConverter.Parse(Soap("InsertP2520Data", "P2520", Analog(1, "P", "1"), Analog(2, "P", "1"), Analog(3, "P", "1")), ref m));
        // The binary-input method refuses a body that has no binary channel.
        Assert.Throws<InvalidDataException>(() => WebSensorXmlConverter.Parse(Soap("InsertP8xxxBinInData", "P8002", Analog(1, "T", "1")), ref m));
        Assert.Throws<InvalidDataException>(() => WebSensorXmlConverter.Parse(Soap("InsertP8xxxData", "P8001"), ref m));
        // XML that is well formed but is not a SOAP method call counts as invalid data, not an XML
        // error.
        Assert.Throws<InvalidDataException>(() => WebSensorXmlConverter.Parse("<a><b/></a>", ref m));
        // An unknown method name is unsupported rather than invalid.
        Assert.Throws<NotSupportedException>(() => WebSensorXmlConverter.Parse(Soap("InsertFooData", "P8001", Analog(1, "T", "1")), ref m));
        // Text that is not XML fails in the XML reader before any SOAP check runs.
        Assert.Throws<XmlException>(() => WebSensorXmlConverter.Parse("{\"JsonType\":2}", ref m));
    }

    /// <summary>
    /// Channel 2 carries only a ValueError code in place of a Value.
    /// </summary>
    internal const string WifiJson = """
        {"JsonType":2,"Sn":"20912345","Desc":"Office","TimeDeviceSample":"2024-05-06T07:08:09Z",
         "Channels":[{"Nr":1,"Quant":"Temperature","Unit":"°C","Value":21.5,"Alarm1":true},{"Nr":2,"Quant":"Humidity","Unit":"%","ValueError":3}]}
        """;

    /// <summary>
    /// Each channel shows one case: a correct analog reading, an analog channel marked incorrect
    /// with error code 2, and a channel with State and two descriptions.
    /// </summary>
    internal const string WebSensor2Json = """
        {"JsonType":5,"JsonVersion":1,"Sn":"21012345","Desc":"Lab","Kind":3,"Interval":300,
         "Channels":[{"Nr":1,"Quant":"Temperature","Unit":"°C","Dec":1,"Value":22.3,"IsValueCorrect":true,"Alarm2":true,"Alarm2On":true},
                     {"Nr":2,"Quant":"Humidity","Unit":"%","IsValueCorrect":false,"ValueError":2},
                     {"Nr":3,"Quant":"Door","BinDescs0":"closed","BinDescs1":"open","State":true,"Alarm1":true}]}
        """;

    [Fact]
    public void JsonTypesParseIntoTheirMessages()
    {
        // ParseType returns the type number and also passes out the parsed object, so the matching
        // decoder works on it without reading the text again.
        Assert.Equal(2, LikeWifiSensJsonDecoderHelper.ParseType(WifiJson, out var wifiObj));
        var wifi = WifiSensorJsonDecoder.Parse(wifiObj);
        Assert.Equal(("20912345", "Office", 2), (wifi.Sn, wifi.Desc, wifi.Channels.Count));
        Assert.Equal((21.5, true), (wifi.Channels[0].Value, wifi.Channels[0].Alarm1));
        Assert.Equal((byte)3, wifi.Channels[1].ValueError);

        Assert.Equal(5, LikeWifiSensJsonDecoderHelper.ParseType(WebSensor2Json, out var ws2Obj));
        var ws2 = WebSensor2JsonDecoder.Parse(ws2Obj);
        Assert.Equal(("21012345", 300), (ws2.Sn, ws2.Interval));
        // The decoder picks a channel class for each entry, and the third entry comes back as the
        // binary class.
        var t = Assert.IsType<WebSensor2AnalogChannel>(ws2.Channels[0]);
        Assert.Equal((22.3, true, true, 1), (t.Value, t.IsValueCorrect, t.Alarm2, t.Dec));
        var rh = Assert.IsType<WebSensor2AnalogChannel>(ws2.Channels[1]);
        Assert.Equal((false, (byte)2), (rh.IsValueCorrect, rh.ValueError));
        var door = Assert.IsType<WebSensor2BinaryChannel>(ws2.Channels[2]);
        Assert.Equal((true, "open", true), (door.State, door.BinDescs1, door.Alarm1));

        // ParseType reports type 7 even though no decoder here handles it, so the caller must
        // choose the decoder.
        Assert.Equal(7, LikeWifiSensJsonDecoderHelper.ParseType("{\"JsonType\":7}", out _));
    }

    [Fact]
    public void JsonRefusals()
    {
        Assert.Throws<InvalidDataException>(() => LikeWifiSensJsonDecoderHelper.ParseType("{\"Sn\":\"1\"}", out _));
        Assert.ThrowsAny<JsonException>(() => LikeWifiSensJsonDecoderHelper.ParseType("<xml/>", out _));
        // The WiFi decoder refuses: no Sn, a channel with neither Value nor ValueError, and an
        // empty Channels array.
        Assert.Throws<InvalidDataException>(() => WifiSensorJsonDecoder.Parse(JObject.Parse("""{"JsonType":2,"Channels":[{"Nr":1,"Quant":"T","Value":1}]}""")));
        Assert.Throws<InvalidDataException>(() => WifiSensorJsonDecoder.Parse(JObject.Parse("""{"JsonType":2,"Sn":"1","Channels":[{"Nr":1,"Quant":"T"}]}""")));
        Assert.Throws<InvalidDataException>(() => WifiSensorJsonDecoder.Parse(JObject.Parse("""{"JsonType":2,"Sn":"1","Channels":[]}""")));
        // The WebSensor2 decoder refuses a channel without Quant, and a channel marked incorrect
        // that has no ValueError.
        Assert.Throws<InvalidDataException>(() => WebSensor2JsonDecoder.Parse(JObject.Parse("""{"JsonType":5,"Sn":"1","Channels":[{"Nr":1,"Unit":"C","Value":1}]}""")));
        Assert.Throws<InvalidDataException>(() => WebSensor2JsonDecoder.Parse(JObject.Parse("""{"JsonType":5,"Sn":"1","Channels":[{"Nr":1,"Quant":"T","IsValueCorrect":false}]}""")));
    }

    internal const string ULoggerJson = """
        [ {"Sn":"30012345","Time":"2024-05-06T07:00:00Z","Channels":[{"Nr":1,"Quant":"Temperature","Unit":"°C","Value":4.5,"Alarm2":true}]},
          {"Sn":"30012345","Time":"2024-05-06T07:05:00Z","Channels":[{"Nr":1,"Quant":"Temperature","Unit":"°C","ValueError":1}]} ]
        """;

    [Fact]
    public void ULoggerArrayParsesIntoSamples()
    {
        List<ULoggerDataSample> samples = new ULoggerDataSampleJsonDecoder().Parse(ULoggerJson);
        Assert.Equal(2, samples.Count);
        // The parsed time is converted with ToUniversalTime before comparing, so its DateTimeKind
        // does not matter.
        Assert.Equal(new DateTime(2024, 5, 6, 7, 5, 0, DateTimeKind.Utc), samples[1].Time.ToUniversalTime());
        Assert.Equal((4.5, true), (samples[0].Channels[0].Value, samples[0].Channels[0].Alarm2));

        // The parser refuses an empty array, elements that are not objects, and a sample without
        // Time. Truncated JSON raises a JsonException instead.
        Assert.Throws<InvalidDataException>(() => new ULoggerDataSampleJsonDecoder().Parse("[]"));
        Assert.Throws<InvalidDataException>(() => new ULoggerDataSampleJsonDecoder().Parse("[1,2]"));
        Assert.Throws<InvalidDataException>(() => new ULoggerDataSampleJsonDecoder().Parse("""[{"Sn":"1","Channels":[{"Nr":1,"Quant":"T","Value":1}]}]"""));
        Assert.ThrowsAny<JsonException>(() => new ULoggerDataSampleJsonDecoder().Parse("[{\"Sn\":"));
    }
}
