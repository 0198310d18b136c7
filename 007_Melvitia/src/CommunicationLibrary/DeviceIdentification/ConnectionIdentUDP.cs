/*
 * The UDP form of the IP connection identity; it differs from the TCP one only by its physical
 * layer and its default port of 30718.
 */
using System.Runtime.Serialization;

using Melvitia.CommunicationLibraryCommon.PhysicalLayer;


namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    [DataContract]
    public class ConnectionIdentUDP : ConnectionIdentTcpUdpBase
    {
        public override PhysicalLayerEnum PhysicalLayer { get { return PhysicalLayerEnum.Udp; } }

        public ConnectionIdentUDP()
            : base()
        {
            Port = 30718;
        }
    }
}
