/*
 * Describes a serial-port link to a device: the port name, the line settings and a one-byte device
 * address. It also supplies the selectable baud rates and addresses. Identity has two levels on
 * top of the base class. The interface level compares only the port name, and the connection level
 * adds the address and baud rate. Only members marked DataMember are written by the data-contract
 * serializer, so Address is not kept across serialization.
 */
using System.IO.Ports;
using System;
using System.Runtime.Serialization;
using Melvitia.Utils.CommonExtensionMethods;
using Melvitia.CommunicationLibraryCommon.PhysicalLayer;

namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    [DataContract]
    public class ConnectionIdentSerialPort : ConnectionIdent
    {
        /// <summary>
        /// Builds a new array on every call, so a caller that changes an element does not change
        /// the list other callers see.
        /// </summary>
        public static int[] Baudrates
        {
            get { return new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800 }; }
        }

        public static byte[] Addresses
        {
            get
            {
                byte[] addrs = new byte[255];
                // The loop ends after i = 254, which yields values 1 through 255. Address 0 is
                // left out, and stopping below 255 keeps the byte counter from wrapping around.
                for (byte i = 0; i < 255; i++)
                {
                    addrs[i] = (byte)(i + 1);
                }
                return addrs;
            }
        }

        public override PhysicalLayerEnum PhysicalLayer { get { return PhysicalLayerEnum.SerialPort; } }

        public Byte Address { get; set; }

        [DataMember]
        public string NameSerialPort { get; set; }
        [DataMember]
        public int Baudrate { get; set; }
        [DataMember]
        public int Databits { get; set; }
        [DataMember]
        public Parity Parity { get; set; }
        [DataMember]
        public StopBits StopBits { get; set; }
        public override object Clone()
        {
            ConnectionIdentSerialPort conn = (ConnectionIdentSerialPort)base.Clone();
            conn.NameSerialPort = NameSerialPort.DeepCloneForSerializableObjects();
            return conn;
        }

        public override bool Equals(object o)
        {
            if (!base.Equals(o)) { return false; }
            ConnectionIdentSerialPort another = (ConnectionIdentSerialPort)o;
            return this.Databits == another.Databits &&
                this.Parity == another.Parity &&
                this.StopBits == another.StopBits;
        }

        /// <summary>
        /// Each step multiplies by 23 and adds the next field. With a base hash of 1 and Baudrate
        /// 9600, the first step gives 1 * 23 + 9600 = 9623.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = hash * 23 + Baudrate.GetHashCode();
            hash = hash * 23 + Databits.GetHashCode();
            hash = hash * 23 + Parity.GetHashCode();
            hash = hash * 23 + StopBits.GetHashCode();
            return hash;
        }

        public override bool EqualsIntf(ConnectionIdent conn)
        {
            if (!base.EqualsIntf(conn)) { return false; }
            // Two serial identities share an interface when their port names match. String ==
            // compares ordinally and treats two nulls as equal.
            return this.NameSerialPort == ((ConnectionIdentSerialPort)conn).NameSerialPort;

        }
        public override int GetIntfHashCode()
        {
            int hash = base.GetIntfHashCode();
            // A null port name contributes 0, so this hash does not throw in cases where
            // EqualsIntf can still compare.
            hash = hash * 23 + (this.NameSerialPort != null ? this.NameSerialPort.GetHashCode() : 0);
            return hash;
        }

        public override string IntfToString()
        {
            return String.Format("{0}", NameSerialPort);
        }

        public override bool EqualsConn(ConnectionIdent conn)
        {
            if (!base.EqualsConn(conn)) { return false; }
            // Both Address and Baudrate are compared here, but GetConnHashCode mixes in only
            // Address. Objects equal under this method therefore still agree on that hash.
            return this.Address == ((ConnectionIdentSerialPort)conn).Address && this.Baudrate == ((ConnectionIdentSerialPort)conn).Baudrate;
        }

        public override int GetConnHashCode()
        {
            int hash = base.GetConnHashCode();
            hash = hash * 23 + Address.GetHashCode();
            return hash;
        }

        public override string ConnToString()
        {
            return String.Format("SerialPort: PortName={0}, Address={1}, Baudrate={2}, Databits={3}, Parity={4}, StopBits={5}",
                NameSerialPort, Address, Baudrate, Databits, Parity, StopBits);
        }
    }
}
