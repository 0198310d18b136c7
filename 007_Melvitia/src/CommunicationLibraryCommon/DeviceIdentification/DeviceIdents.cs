/*
 * Identification records for device kinds, each derived from DeviceIdent. Each class fixes its
 * DevType and, where it has one, a default serial port setup. Every serial default uses Com1,
 * address 0x01, 8 data bits and one stop bit, and the kinds differ only in baud rate and parity.
 * The U-Logger and WebSensor2 records have no serial default and throw instead.
 */
using System;
using System.IO.Ports;
using System.Runtime.Serialization;

using Melvitia.CommunicationLibrary.DeviceIdentification;

namespace Melvitia.CommunicationLibraryCommon.DeviceIdentification
{
    /// <summary>
    /// Commeter identification record
    /// </summary>
    [DataContract]
    public class CommeterIdent : DeviceIdent
    {
        /// <summary>
        /// A constant for the class; DeviceTypesNames.DevTypeToName turns it into the display name
        /// "Commeter".
        /// </summary>
        public override Melvitia.Types.DevType DevType { get { return Melvitia.Types.DevType.DEV_COMMETER; } }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // A new object is built on each read, so a caller may change the returned settings
                // without affecting what the next read gives. Here the values are 9600 baud and no
                // parity.
                return new ConnectionIdentSerialPort
                {
                    NameSerialPort = "Com1",
                    Baudrate = 9600,
                    Address = 0x01,
                    Databits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None
                };
            }
        }
    }

    /// <summary>
    /// U-Logger identification record
    /// </summary>
    [DataContract]
    public class ULoggerIdent : DeviceIdent
    {
        /// <summary>
        /// A constant like every DevType in this file; each class in the file maps to a different
        /// DevType value.
        /// </summary>
        public override Melvitia.Types.DevType DevType { get { return Melvitia.Types.DevType.DEV_ULOGGER; } }

        /// <summary>
        /// Not connected through a serial port, so this always throws NotSupportedException.
        /// </summary>
        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // Code that reads the default serial port of any DeviceIdent has to handle this
                // exception for U-Logger records.
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// MSP bootloader identification record
    /// </summary>
    [DataContract]
    public class MspBootloader : DeviceIdent
    {
        public override Melvitia.Types.DevType DevType { get { return Melvitia.Types.DevType.DEV_MSP_BOOTLOADER; } }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // Same as the Commeter default except for even parity.
                return new ConnectionIdentSerialPort
                {
                    NameSerialPort = "Com1",
                    Baudrate = 9600,
                    Address = 0x01,
                    Databits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.Even
                };
            }
        }
    }

    /// <summary>
    /// SGX sensor identification record
    /// </summary>
    [DataContract]
    public class SgxSensorIdent : DeviceIdent
    {
        public override Melvitia.Types.DevType DevType { get { return Melvitia.Types.DevType.DEV_SGX_SENSOR; } }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // Identical to the Commeter default: 9600 baud, no parity.
                return new ConnectionIdentSerialPort
                {
                    NameSerialPort = "Com1",
                    Baudrate = 9600,
                    Address = 0x01,
                    Databits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None
                };
            }
        }
    }

    /// <summary>
    /// LoRa sensor identification record
    /// </summary>
    [DataContract]
    public class LoraSensorIdent : DeviceIdent
    {
        /// <summary>
        /// Shown as "LoRa sensor" by DeviceTypesNames.DevTypeToName.
        /// </summary>
        public override Melvitia.Types.DevType DevType { get { return Melvitia.Types.DevType.DEV_LORA_SENSOR; } }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // 115200 baud, twelve times the 9600 of the Commeter, SGX sensor and MSP
                // bootloader defaults; all other settings are the same.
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
    }

    /// <summary>
    /// Flash monitor identification record
    /// </summary>
    [DataContract]
    public class FlashMonitorIdent : DeviceIdent
    {
        public override Melvitia.Types.DevType DevType { get { return Melvitia.Types.DevType.DEV_FLASH_MONITOR; } }

        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // The same settings as the LoRa sensor default.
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
    }

    /// <summary>
    /// WebSensor2 identification record
    /// </summary>
    [DataContract]
    public class WebSensor2Ident : DeviceIdent
    {
        public override Melvitia.Types.DevType DevType { get { return Melvitia.Types.DevType.DEV_WEBSENSOR2; } }

        /// <summary>
        /// Not connected through a serial port, so this always throws NotSupportedException.
        /// </summary>
        public override ConnectionIdentSerialPort GetDefaultConnectionIdentSerialPort
        {
            get
            {
                // As with the U-Logger record, a caller reading this default needs a separate path
                // for WebSensor2 records.
                throw new NotSupportedException();
            }
        }
    }
}
