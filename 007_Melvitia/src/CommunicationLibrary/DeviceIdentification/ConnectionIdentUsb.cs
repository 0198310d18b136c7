/*
 * Base for USB connection identities. Vendor and product IDs are stored as 16-bit numbers but
 * exposed and serialized as four-digit hexadecimal strings. The string setters check and parse
 * their input, the getters format the stored number, and interface equality compares both IDs.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Melvitia.CommunicationLibrary.DeviceIdentification
{
    [DataContract]
    [KnownType(typeof(ConnectionIdentUsbHid))]
    [KnownType(typeof(ConnectionIdentUsbHID_DEPRECATED))]
    [KnownType(typeof(ConnectionIdentFtdid2xx))]
    public abstract class ConnectionIdentUsb : ConnectionIdent
    {
        #region ustawienia VendorId i ProductId

        private static bool IsVendorProductStrValid(string strVal)
        {
            // Accepts exactly four hex digits in either case: "04d8" passes, while "4D8" and
            // "04D8A" fail. A null argument makes Regex.IsMatch throw.
            return Regex.IsMatch(strVal, "\\A[\\da-fA-F]{4}\\Z");
        }

        [DataMember]
        public string VendorId
        {
            // Formats the value as four uppercase hex digits. Setting "1a2b" stores 0x1A2B (6699),
            // and the getter then returns "1A2B".
            get { return VendorIdInt.ToString("X4"); }
            set
            {
                if (!IsVendorProductStrValid(value))
                {
                    throw new System.ArgumentException("ConnectionIdentUsb.VendorId: set: Invalid format.");
                }
                VendorIdInt = ushort.Parse(value, NumberStyles.HexNumber);
            }
        }

        [DataMember]
        public string ProductId
        {
            get { return ProductIdInt.ToString("X4"); }
            set
            {
                if (!IsVendorProductStrValid(value))
                {
                    throw new System.ArgumentException("ConnectionIdentUsb.ProductId:set: Invalid format.");
                }
                ProductIdInt = ushort.Parse(value, NumberStyles.HexNumber);
            }
        }

        public virtual ushort VendorIdInt { get; set; }
        public virtual ushort ProductIdInt { get; set; }
        #endregion ustawienia VendorId i ProductId

        public override bool EqualsIntf(ConnectionIdent conn)
        {
            if (!base.EqualsIntf(conn)) { return false; }

            // Comparing the formatted strings gives the same result as comparing the stored
            // numbers, since X4 has one spelling per ushort value.
            return this.VendorId == ((ConnectionIdentUsb)conn).VendorId && this.ProductId == ((ConnectionIdentUsb)conn).ProductId;
        }
    }
}
