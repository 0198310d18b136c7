using System.Runtime.Serialization;

using Melvitia.CommunicationLibraryCommon.PhysicalLayer;

namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    /// <summary>
    /// USB device driven through the FTDI D2XX driver, identified by VID and PID.
    /// </summary>
    [DataContract]
    public class ConnectionIdentFtdid2xx : ConnectionIdentUsb
    {
        public override PhysicalLayerEnum PhysicalLayer { get { return PhysicalLayerEnum.UsbFtdiD2xx; } }

        public override string IntfToString()
        {
            return "USB";
        }

        public override string ConnToString()
        {
            return string.Format("USB D2XX: VID={0}, PID={1}", VendorId, ProductId);
        }
    }
}
