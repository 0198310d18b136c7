/*
 * Defines the serializable identification record for a device: its type, protocol, optional serial
 * number and the connection used to reach it. Each concrete record fixes its device type. Some
 * also set a protocol in the constructor and offer a default serial-port setup. Display properties
 * turn missing values into "---". Clone copies the record along with its own copy of the
 * connection identity.
 */
using System;
using System.Runtime.Serialization;
using System.IO.Ports;

using Melvitia.VisionCommon;
using Melvitia.CommunicationLibraryCommon.Protocols;
using Melvitia.CommunicationLibraryCommon.PhysicalLayer;
using Melvitia.CommunicationLibraryCommon.DeviceIdentification;

namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    /// <summary>
    /// Basic device identification.
    /// </summary>
    [DataContract]
    [KnownType(typeof(UnknownDeviceIdent))]
    [KnownType(typeof(MultiLoggerIdent))]
    [KnownType(typeof(RSLoggerIdent))]
    [KnownType(typeof(MSIdent))]
    [KnownType(typeof(XPortIdent))]
    [KnownType(typeof(ConnectionIdent))]
    [KnownType(typeof(CommeterIdent))]
    [KnownType(typeof(ULoggerIdent))]
    [KnownType(typeof(MspBootloader))]
    [KnownType(typeof(SgxSensorIdent))]
    [KnownType(typeof(LoraSensorIdent))]
    [KnownType(typeof(FlashMonitorIdent))]
    [KnownType(typeof(WebSensor2Ident))]    
    public abstract class DeviceIdent : ICloneable
    {
        /// <summary>
        /// Placeholder shown wherever a value is missing or, for an unknown device, has no meaning.
        /// </summary>
        private const string UNKNOWN_INFO_STR = "---";
        public abstract Melvitia.Types.DevType DevType { get; }

        /// <summary>
        /// May be null. ToString and ConnectionInfo check for this, and Clone keeps it null.
        /// </summary>
        [DataMember]
        public ConnectionIdent ConnIdent { get; set; }
        /// <summary>
        /// Several subclasses set this in their constructors. The data-contract serializer skips
        /// constructors, so deserialized records take this value from the stream instead.
        /// </summary>
        [DataMember]
        public ProtocolTypesEnum ProtocolType { get; set; }
        [DataMember]
        public int? SerialNumber { get; set; }

        /// <summary>
        /// Not every subclass supports this: MSIdent throws NotSupportedException and XPortIdent
        /// throws InvalidOperationException, so callers must expect an exception.
        /// </summary>
        public abstract ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort { get; }

        public string DevTypeString { get { return TurtleConsts.Instance.DeviceTypesNames.DevTypeToName(DevType); } }

        public override string ToString()
        {
            // For an UnknownDeviceIdent, the protocol and serial number print as "---" even when
            // set. A missing serial number or connection also prints as "---".
            return string.Format(
                "Device type={0}, Protocol={1}, SerialNumber={2}, ConnIdent: {3}",
                TurtleConsts.Instance.DeviceTypesNames.DevTypeToName(DevType),
                (this is UnknownDeviceIdent) ? UNKNOWN_INFO_STR : ProtocolType.ToString(),
                (this is UnknownDeviceIdent) ? UNKNOWN_INFO_STR : (SerialNumber.HasValue ? SerialNumber.ToString() : UNKNOWN_INFO_STR),
                ConnIdent != null ? ConnIdent.ConnToString() : UNKNOWN_INFO_STR
                );
        }

        /// <summary>
        /// Gives the same name as DevTypeString.
        /// </summary>
        public string DeviceTypeInfo { get { return TurtleConsts.Instance.DeviceTypesNames.DevTypeToName(DevType); } }

        /// <summary>
        /// Returns "---" when no serial number is known, and otherwise its decimal text; for
        /// example, 1234 gives "1234".
        /// </summary>
        public string SerialNumberInfo
        {
            get
            {
                if (!SerialNumber.HasValue)
                {
                    return UNKNOWN_INFO_STR;
                }
                return SerialNumber.ToString();
            }
        }

        public string ConnectionInfo
        {
            get
            {
                if (ConnIdent == null)
                {
                    return UNKNOWN_INFO_STR;
                }
                return ConnIdent.ConnToString();
            }
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies each field as it is. ProtocolType and SerialNumber are
            // values, so only the reference-typed ConnIdent needs its own clone below.
            DeviceIdent clone = (DeviceIdent)MemberwiseClone();
            // Without this line, the clone and the source would share one connection object, and a
            // change to one would show in the other.
            clone.ConnIdent = ConnIdent != null ? (ConnectionIdent)ConnIdent.Clone() : null;
            return clone;
        }
    }

    /// <summary>
    /// Generic unknown device
    /// </summary>
    [DataContract]
    public class UnknownDeviceIdent : DeviceIdent
    {
        public override Melvitia.Types.DevType DevType { get { return Melvitia.Types.DevType.DEV_UNKNOWN; } }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // Returns a new object on each read, so callers may change it freely. The settings
                // are Com1 at 38400 baud, address 1, 8 data bits, no parity and one stop bit.
                return new ConnectionIdentSerialPort
                {
                    NameSerialPort = "Com1",
                    Baudrate = 38400,
                    Address = 0x01,
                    Databits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None
                };
            }
        }
    }

    /// <summary>
    /// Basic Mini-Sport identification record
    /// </summary>
    [DataContract]
    public class MSIdent : DeviceIdent
    {
        /// <summary>
        /// Returns appropriate device type
        /// </summary>
        public override Melvitia.Types.DevType DevType
        {
            get
            {
                return Melvitia.Types.DevType.DEV_MINISERIES;
            }
        }

        /// <summary>
        /// MSIdent sets no protocol in a constructor, unlike the logger records, so ProtocolType
        /// keeps the enum default until assigned. It also offers no default serial setup.
        /// </summary>
        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Basic Multilogger identification record
    /// </summary>
    [DataContract]
    public class MultiLoggerIdent : DeviceIdent
    {
        /// <summary>
        /// Returns appropriate device type
        /// </summary>
        public override Melvitia.Types.DevType DevType
        {
            get
            {
                return Melvitia.Types.DevType.DEV_MULTILOGGER;
            }
        }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // Same layout as the unknown-device default, except for 115200 baud.
                return new ConnectionIdentSerialPort
                {
                    NameSerialPort = "Com1",
                    Baudrate = 115200,
                    Address = 0x01,
                    Databits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None
                };
            }
        }

        public MultiLoggerIdent()
        {
            ProtocolType = ProtocolTypesEnum.MultiloggerProtocol;
        }
    }

    /// <summary>
    /// Basic RS identification record
    /// </summary>
    [DataContract]
    public class RSLoggerIdent : DeviceIdent
    {
        /// <summary>
        /// Returns appropriate device type
        /// </summary>
        public override Melvitia.Types.DevType DevType
        {
            get
            {
                return Melvitia.Types.DevType.DEV_RSLOGGER;
            }
        }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // Same settings as the unknown-device default: Com1, 38400 baud, address 1, 8 data
                // bits, no parity, one stop bit.
                return new ConnectionIdentSerialPort
                {
                    NameSerialPort = "Com1",
                    Baudrate = 38400,
                    Address = 0x01,
                    Databits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None
                };
            }
        }

        public RSLoggerIdent()
        {
            ProtocolType = ProtocolTypesEnum.RSLoggerProtocol;
        }
    }

    /// <summary>
    /// Identification of XPort common flash
    /// </summary>
    [DataContract]
    public class XPortIdent : DeviceIdent
    {
        /// <summary>
        /// Returns appropriate device type
        /// </summary>
        public override Melvitia.Types.DevType DevType
        {
            get
            {
                return Melvitia.Types.DevType.DEV_XPORT;
            }
        }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // Reading this on an XPort record throws InvalidOperationException, a different
                // exception type from MSIdent's, so a handler for one does not catch the other.
                throw new InvalidOperationException();
            }
        }

        public XPortIdent()
        {
            ProtocolType = ProtocolTypesEnum.XPortFlashProtocol;
        }
    }
}
