/*
 * Shared base for the TCP and UDP identities. It holds the host address, MAC address and port,
 * defines interface identity as address plus port, and formats these for display.
 */
using System;
using System.Runtime.Serialization;

using Melvitia.Utils.CommonExtensionMethods;

namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    /// <summary>
    /// KnownType lets the data-contract serializer restore a TCP or UDP object that was stored
    /// through a reference of this base type.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ConnectionIdentTCPIP))]
    [KnownType(typeof(ConnectionIdentUDP))]
    public abstract class ConnectionIdentTcpUdpBase : ConnectionIdent
    {
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string MACAddress { get; set; }
        [DataMember]
        public int Port { get; set; }

        public ConnectionIdentTcpUdpBase()
        {
            // The data-contract serializer does not run constructors. This default therefore
            // applies only to objects built in code, and deserialized objects take Address from
            // the stream.
            this.Address = "192.168.1.1";
        }

        public override bool EqualsIntf(ConnectionIdent conn)
        {
            if (!base.EqualsIntf(conn)) { return false; }
            // Address must be non-null here, because Equals is called on it. MACAddress is not
            // part of the comparison.
            return this.Address.Equals(((ConnectionIdentTcpUdpBase)conn).Address) &&
                this.Port == ((ConnectionIdentTcpUdpBase)conn).Port;
        }

        public override int GetIntfHashCode()
        {
            int hash = base.GetIntfHashCode();
            hash = hash * 23 + (this.Address != null ? this.Address.GetHashCode() : 0);
            hash = hash * 23 + this.Port.GetHashCode();
            return hash;
        }

        public override string IntfToString()
        {
            return string.Format("Ethernet: {0}", this.Address.ToString());
        }

        public override string ConnToString()
        {
            return string.Format("IP: Address: {0}, Port: {1}", this.Address.ToString(), this.Port);
        }

        public override object Clone()
        {
            ConnectionIdentTcpUdpBase conn = (ConnectionIdentTcpUdpBase)base.Clone();
            conn.Address = Address.DeepCloneForSerializableObjects();
            return conn;
        }
    }
}
