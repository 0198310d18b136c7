using System;
using System.Runtime.Serialization;

using Melvitia.CommunicationLibraryCommon.PhysicalLayer;

namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    /// <summary>
    /// Describes how a device is reached. Identity has two levels: the interface (for example the
    /// serial port) and the connection on it (for example the device address on that port).
    /// Equals and GetHashCode compare whole connections.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ConnectionIdentSerialPort))]
    [KnownType(typeof(ConnectionIdentTCPIP))]
    [KnownType(typeof(ConnectionIdentUDP))]
    [KnownType(typeof(ConnectionIdentUsbHid))]
    [KnownType(typeof(ConnectionIdentUsbHID_DEPRECATED))]
    [KnownType(typeof(ConnectionIdentFtdid2xx))]
    public abstract class ConnectionIdent : ICloneable
    {
        public abstract PhysicalLayerEnum PhysicalLayer { get; }

        /// <summary>
        /// Memberwise copy; subclasses copy their reference members.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object o)
        {
            return EqualsConn(o as ConnectionIdent);
        }

        public override int GetHashCode()
        {
            return GetConnHashCode();
        }

        /// <summary>
        /// Same interface: same concrete type on the same physical layer.
        /// </summary>
        public virtual bool EqualsIntf(ConnectionIdent conn)
        {
            return conn != null && conn.GetType() == GetType() && conn.PhysicalLayer == PhysicalLayer;
        }

        public virtual int GetIntfHashCode()
        {
            int hash = 17;
            hash = hash * 23 + GetType().GetHashCode();
            hash = hash * 23 + PhysicalLayer.GetHashCode();
            return hash;
        }

        public abstract string IntfToString();

        /// <summary>
        /// Same connection: the same interface, plus what subclasses add.
        /// </summary>
        public virtual bool EqualsConn(ConnectionIdent conn)
        {
            return EqualsIntf(conn);
        }

        public virtual int GetConnHashCode()
        {
            return GetIntfHashCode();
        }

        public abstract string ConnToString();
    }
}
