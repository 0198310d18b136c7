using System;

using Melvitia.VisionCommon;
using Melvitia.CommunicationLibraryCommon.PhysicalLayer;
using System.Runtime.Serialization;

namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    /// <summary>
    /// Identification of USB in HID mode devices connection
    /// </summary>
    [DataContract]
    public class ConnectionIdentUsbHID_DEPRECATED : ConnectionIdentUsb
    {
        /// <summary>
        /// Device path
        /// </summary>
        [DataMember]
        public string DevicePath { get; private set; }

        /// <summary>
        /// Takes VID and PID from the device path. For example, "…#vid_12ab&amp;pid_34cd#…" splits
        /// into parts[1]="12ab&amp;…" and parts[2]="34cd#…".
        /// </summary>
        public ConnectionIdentUsbHID_DEPRECATED(string devicePath)            
        {
            DevicePath = devicePath;
            string[] splitDevPath = { "vid_", "pid_" };
            // The split is case-sensitive and needs text both before "vid_" and after "pid_".
            // Otherwise the indexing or Substring throws.
            string[] foundDevPath = devicePath.Split(splitDevPath, StringSplitOptions.RemoveEmptyEntries);
            // The four characters must be hex, or the VendorId setter throws ArgumentException.
            VendorId = foundDevPath[1].Substring(0, 4);
            ProductId = foundDevPath[2].Substring(0, 4);
        }

        /// <summary>
        /// Returns appriopriate connection type
        /// </summary>
        public override PhysicalLayerEnum PhysicalLayer { get { return PhysicalLayerEnum.UsbHID; } }

        /// <summary>
        /// Returns text presenting an interface in a nice way
        /// </summary>
        /// <returns>Interface presentation text</returns>
        public override string IntfToString()
        {
            return "USB";
        }

        /// <summary>
        /// Returns text presenting a connection in a nice way
        /// </summary>
        /// <returns>Connection presentation text</returns>
        public override string ConnToString()
        {
            return string.Format("USB: VID={0}, PID={1}", VendorId, ProductId);
        }

        /// <summary>
        /// Checks if interface objects are equal
        /// </summary>
        /// <param name="conn">second object to compare to</param>
        /// <returns>True if equal, false otherwise</returns>
        public override bool EqualsIntf(ConnectionIdent conn)
        {
            if (!base.EqualsIntf(conn)) { return false; }
            // Identity rests on the full path, in addition to the VID and PID compared in base.
            return this.DevicePath == ((ConnectionIdentUsbHID_DEPRECATED)conn).DevicePath;
        }
    }
}
