using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace WebSensorParser.Verifiers
{
    /// <summary>
    /// One channel of a SOAP sample. An analog channel has Value, or Error (1..16) when the device
    /// could not measure; a binary channel has State instead.
    /// </summary>
    public class SoapChannel
    {
        public int Number { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }
        public double? Value { get; set; }
        public int? Error { get; set; }
        public bool? State { get; set; }
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }

        public bool IsBinary { get { return State.HasValue; } }
    }

    /// <summary>
    /// A sample of one device family. Verify refuses a sample that does not fit the family: a
    /// device name outside the family's pattern, too many or too few channels, a binary channel
    /// where the family has none, or a missing channel that the family requires.
    /// </summary>
    public abstract class SoapVerifier
    {
        public int SerialNumber { get; set; }
        public string DeviceName { get; set; }
        public List<SoapChannel> Channels { get; set; } = new List<SoapChannel>();

        protected abstract Regex DeviceNamePattern { get; }

        protected virtual int MaxChannels { get { return 4; } }

        protected virtual bool AllowsBinary { get { return false; } }

        protected virtual bool RequiresBinary { get { return false; } }

        protected virtual bool RequiresCO2 { get { return false; } }

        public void Verify()
        {
            string family = GetType().Name;
            if (SerialNumber <= 0)
                throw new InvalidDataException($"{family}: SerialNumber must be positive.");
            if (DeviceName == null || !DeviceNamePattern.IsMatch(DeviceName))
                throw new InvalidDataException($"{family}: device '{DeviceName}' is not of this family.");
            if (Channels.Count == 0 || Channels.Count > MaxChannels)
                throw new InvalidDataException($"{family}: 1 to {MaxChannels} channels expected, {Channels.Count} found.");
            if (Channels.GroupBy(ch => ch.Number).Any(g => g.Count() > 1) || Channels.Any(ch => ch.Number < 1))
                throw new InvalidDataException($"{family}: channel numbers must be positive and unique.");
            if (!AllowsBinary && Channels.Any(ch => ch.IsBinary))
                throw new InvalidDataException($"{family}: binary channels are not supported.");
            if (RequiresBinary && !Channels.Any(ch => ch.IsBinary))
                throw new InvalidDataException($"{family}: a binary channel is required.");
            if (RequiresCO2 && !Channels.Any(ch => ch.Quantity == "CO2"))
                throw new InvalidDataException($"{family}: a CO2 channel is required.");
            foreach (var ch in Channels.Where(ch => !ch.IsBinary))
            {
                if (ch.Value.HasValue == ch.Error.HasValue)
                    throw new InvalidDataException($"{family}: channel {ch.Number} needs either Value or Error.");
                if (ch.Error < 1 || ch.Error > 16)
                    throw new InvalidDataException($"{family}: channel {ch.Number} error code must be 1..16.");
            }
        }
    }

    /// <summary>Tx and Hx sensors (temperature, humidity).</summary>
    public class HxxxxVerifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^[TH]\d{4}$"); } }
    }

    /// <summary>Txxxx sensors.</summary>
    public class TxxxxVerifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^T\d{4}$"); } }
    }

    /// <summary>Hxxxx sensors with a CO2 channel.</summary>
    public class HxxxxCO2Verifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^H\d{4}$"); } }
        protected override bool RequiresCO2 { get { return true; } }
    }

    /// <summary>Txxxx sensors with a CO2 channel.</summary>
    public class TxxxxCO2Verifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^T\d{4}$"); } }
        protected override bool RequiresCO2 { get { return true; } }
    }

    /// <summary>P85xx sensors.</summary>
    public class P85xxVerifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^P85\d{2}$"); } }
    }

    /// <summary>P8xxx sensors (temperature, humidity).</summary>
    public class P8xxxVerifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^P8\d{3}$"); } }
    }

    /// <summary>P8xxx sensors with binary inputs.</summary>
    public class P8xxxBinInVerifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^P8\d{3}$"); } }
        protected override bool AllowsBinary { get { return true; } }
        protected override bool RequiresBinary { get { return true; } }
    }

    /// <summary>MS data loggers, up to 16 analog or binary channels.</summary>
    public class MSxVerifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^MS\d+\w*$"); } }
        protected override int MaxChannels { get { return 16; } }
        protected override bool AllowsBinary { get { return true; } }
    }

    /// <summary>P2520 sensors, up to two channels.</summary>
    public class P2520Verifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^P2520$"); } }
        protected override int MaxChannels { get { return 2; } }
    }

    /// <summary>Devices of other makers: any name, up to 16 analog or binary channels.</summary>
    public class _3rdPtyDevVerifier : SoapVerifier
    {
        protected override Regex DeviceNamePattern { get { return new Regex(@"^\S.*$"); } }
        protected override int MaxChannels { get { return 16; } }
        protected override bool AllowsBinary { get { return true; } }
    }
}
