/*
 * The rights level for a device; DeviceId may be null.
 */
using CalleLia.Enums;

namespace CalleLia.VM
{
    public class DeviceRightsVM
    {
        public int? DeviceId { get; set; }

        public DeviceRightsEnum DeviceRights { get; set; }
    }
}
