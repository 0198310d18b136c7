/*
 * Turns a device's SOAP request text into a filled and verified SoapVerifier. Parse finds the call
 * element in the envelope body and looks its name up in Verifiers to get the family's verifier. It
 * copies SerialNumber, DeviceName and every Channel element into it, then runs Verify, so a sample
 * that breaks the family's rules throws before anything is returned. The matched method goes back
 * to the caller through the ref argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.SoapModel;

namespace WebSensorParserNetStd.Converters
{
    /// <summary>
    /// Parses a device's SOAP request: the element inside soap:Body names the method and holds
    /// SerialNumber, DeviceName and one Channel element per channel (Number, Quantity, Unit, then
    /// Value, Error or State, and Alarm1, Alarm2). Namespaces are not checked.
    /// </summary>
    public static class WebSensorXmlConverter
    {
        /// <summary>
        /// Holds factories rather than instances, so each Parse gets a fresh verifier whose
        /// Channels list starts empty. Some methods share a family; InsertTxData and StoreTxSample,
        /// for example, both give HxxxxVerifier. CheckSnap has no entry, so Parse rejects it with
        /// NotSupportedException.
        /// </summary>
        private static readonly Dictionary<SoapMethodEnum, Func<SoapVerifier>> Verifiers = new Dictionary<SoapMethodEnum, Func<SoapVerifier>>
        {
            { SoapMethodEnum.InsertTxData, () => new HxxxxVerifier() },
            { SoapMethodEnum.StoreTxSample, () => new HxxxxVerifier() },
            { SoapMethodEnum.InsertTxxxxData, () => new TxxxxVerifier() },
            { SoapMethodEnum.InsertHxCO2Data, () => new HxxxxCO2Verifier() },
            { SoapMethodEnum.StoreHxCO2Sample, () => new HxxxxCO2Verifier() },
            { SoapMethodEnum.InsertTxxxxCO2Data, () => new TxxxxCO2Verifier() },
            { SoapMethodEnum.InsertP85xxData, () => new P85xxVerifier() },
            { SoapMethodEnum.InsertP8xxxData, () => new P8xxxVerifier() },
            { SoapMethodEnum.InsertMSxData, () => new MSxVerifier() },
            { SoapMethodEnum.InsertP2520Data, () => new P2520Verifier() },
            { SoapMethodEnum.Insert3rdPtyDevData, () => new _3rdPtyDevVerifier() },
            { SoapMethodEnum.InsertP8xxxBinInData, () => new P8xxxBinInVerifier() },
        };

        /// <summary>
        /// Text that is not XML throws XmlException. Well-formed XML without a known method throws
        /// NotSupportedException, and a sample that does not fit its family InvalidDataException.
        /// </summary>
        public static object Parse(string xml, ref SoapMethodEnum method)
        {
            var doc = XDocument.Parse(xml);
            // Any namespace is accepted. If the root is not Envelope, or it has no Body child,
            // body stays null and the check below throws InvalidDataException, not
            // NotSupportedException.
            var body = doc.Root?.Name.LocalName == "Envelope"
                ? doc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Body")
                : null;
            // The first child element of Body is taken as the call; any later siblings are
            // ignored.
            var call = body?.Elements().FirstOrDefault();
            if (call == null)
                throw new InvalidDataException("SOAP envelope with a method in its body expected.");

            SoapMethodEnum found;
            Func<SoapVerifier> create;
            // Matching is case-sensitive. The name must be an enum member and also have an entry
            // in Verifiers.
            if (!Enum.TryParse(call.Name.LocalName, false, out found) || !Verifiers.TryGetValue(found, out create))
                throw new NotSupportedException($"Unknown SOAP method: {call.Name.LocalName}");
            // Assigned only after the name is accepted, so on the throws above the caller's value
            // stays unchanged.
            method = found;

            var verifier = create();
            // Text that is not an integer makes XmlConvert throw FormatException or
            // OverflowException. A value of 0 passes here, but Verify rejects it.
            verifier.SerialNumber = XmlConvert.ToInt32(Required(call, "SerialNumber"));
            verifier.DeviceName = Required(call, "DeviceName");
            // Channel elements are read in document order and other children are skipped. Zero
            // channels pass here, but Verify rejects them.
            foreach (var ch in call.Elements().Where(e => e.Name.LocalName == "Channel"))
            {
                // An absent optional element gives null, or false for the alarms. An empty one
                // such as <Value/> gives "", which XmlConvert rejects with FormatException. State
                // accepts true, false, 1 or 0, and any State makes the channel binary.
                verifier.Channels.Add(new SoapChannel
                {
                    Number = XmlConvert.ToInt32(Required(ch, "Number")),
                    Quantity = Required(ch, "Quantity"),
                    Unit = Optional(ch, "Unit"),
                    Value = Optional(ch, "Value") == null ? (double?)null : XmlConvert.ToDouble(Optional(ch, "Value")),
                    Error = Optional(ch, "Error") == null ? (int?)null : XmlConvert.ToInt32(Optional(ch, "Error")),
                    State = Optional(ch, "State") == null ? (bool?)null : XmlConvert.ToBoolean(Optional(ch, "State")),
                    Alarm1 = Optional(ch, "Alarm1") != null && XmlConvert.ToBoolean(Optional(ch, "Alarm1")),
                    Alarm2 = Optional(ch, "Alarm2") != null && XmlConvert.ToBoolean(Optional(ch, "Alarm2")),
                });
            }
            // Runs only after every channel has been added, because its checks span the whole
            // list.
            verifier.Verify();
            return verifier;
        }

        /// <summary>
        /// Takes the first child with that local name and returns its trimmed text. It returns null
        /// when the child is absent and "" when the child is empty or only whitespace.
        /// </summary>
        private static string Optional(XElement parent, string name)
        {
            return parent.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
        }

        /// <summary>
        /// An absent element and an empty or whitespace-only one both count as missing.
        /// </summary>
        private static string Required(XElement parent, string name)
        {
            var value = Optional(parent, name);
            if (string.IsNullOrEmpty(value))
                throw new InvalidDataException($"Element {name} is missing in {parent.Name.LocalName}.");
            return value;
        }
    }
}
