/*
 * Transport kinds that each ConnectionIdent subclass reports through its PhysicalLayer property.
 */
namespace Melvitia.CommunicationLibraryCommon.PhysicalLayer
{
    public enum PhysicalLayerEnum
    {
        SerialPort,
        TcpIp,
        Udp,
        UsbHID,
        UsbFtdiD2xx
    }
}
