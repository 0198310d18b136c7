using System.Text;
using WebSensorParserNetStd.SoapModel;
using WebSensorParserNetStd.Converters;

namespace CdbIngestService.Converters;

public class DeviceSoapXmlParser
{
    private static Encoding _encoding;

    static DeviceSoapXmlParser()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Codepage 0 gives the system default ANSI page; a multibyte default, or none (systems
        // without an ANSI page), is replaced with ISO-8859-1 (28591) so that every byte maps to
        // one character.
        _encoding = CodePagesEncodingProvider.Instance.GetEncoding(0);
        if (_encoding?.IsSingleByte != true)
            _encoding = Encoding.GetEncoding(28591);
    }

    public static (object result, SoapMethodEnum soapMethod) Parse(byte[] payload)
    {
        // Decodes the whole payload with the fixed encoding; any XML encoding declaration is not
        // consulted.
        var xml = _encoding.GetString(payload);

        return Parse(xml);
    }

    public static (object result, SoapMethodEnum soapMethod) Parse(string xml)
    {
        // Initial value passed by ref; the converter may overwrite it with the detected method.
        var soapMethod = SoapMethodEnum.CheckSnap;
        var parsed = WebSensorXmlConverter.Parse(xml, ref soapMethod);

        return (parsed, soapMethod);
    }
}
