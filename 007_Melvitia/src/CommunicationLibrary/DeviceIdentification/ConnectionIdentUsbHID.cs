using Melvitia.VisionCommon;
using Melvitia.CommunicationLibraryCommon.PhysicalLayer;
using System.Runtime.Serialization;


namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    /// <summary>
    /// HID USB connection. The serial number tells apart devices that share the same VID and PID.
    /// </summary>
    [DataContract]
    public class ConnectionIdentUsbHid : ConnectionIdentUsb
    {
        [DataMember]
        public string SerialNumber { get; set; }
        /// <summary>
        /// Returns appriopriate connection type
        /// </summary>
        public override PhysicalLayerEnum PhysicalLayer { get { return PhysicalLayerEnum.UsbHID; } }

        /// <summary>
        /// Checks if interface objects are equal
        /// </summary>
        /// <param name="conn">second object to compare to</param>
        /// <returns>True if equal, false otherwise</returns>
        public override bool EqualsIntf(ConnectionIdent conn)
        {
            if (!base.EqualsIntf(conn)) { return false; }
            // A null serial number matches only another null serial number.
            return this.SerialNumber == ((ConnectionIdentUsbHid)conn).SerialNumber;
        }

        /// <summary>
        /// Returns text presenting an interface in a nice way
        /// </summary>
        /// <returns>Interface presentation text</returns>
        public override string IntfToString()
        {
            // The interface text is the same for every HID device, so it cannot tell devices
            // apart.
            return "USB";
        }

        /// <summary>
        /// Returns text presenting a connection in a nice way
        /// </summary>
        /// <returns>Connection presentation text</returns>
        public override string ConnToString()
        {
            return string.Format("USB: VID={0}, PID={1}, SN={2}",
                VendorId, ProductId, SerialNumber);
        }
    }
}
