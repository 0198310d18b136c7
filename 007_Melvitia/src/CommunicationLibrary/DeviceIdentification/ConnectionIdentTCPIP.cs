/*
 * The TCP form of the IP connection identity: it defaults the port to 10001 and adds a serialized
 * TLS flag, which the inherited interface comparison does not look at.
 */
using System.Runtime.Serialization;

using Melvitia.CommunicationLibraryCommon.PhysicalLayer;
using Melvitia.Utils.CommonExtensionMethods;

namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    [DataContract]
    public class ConnectionIdentTCPIP : ConnectionIdentTcpUdpBase
    {
        public ConnectionIdentTCPIP() : base()
        {
            Port = 10001;
        }

        public override PhysicalLayerEnum PhysicalLayer { get { return PhysicalLayerEnum.TcpIp; } }
        [DataMember]
        public bool UseTls { get; set; }
    }
}
