/*
 * Holds one shared TurtleConsts object whose DeviceTypesNames turns each DevType into a display
 * name. Values missing from the table fall back to the enum member name.
 */
using System.Collections.Generic;

using Melvitia.Types;

namespace Melvitia.VisionCommon
{
    /// <summary>
    /// Shared constants, reached through Instance.
    /// </summary>
    public sealed class TurtleConsts
    {
        /// <summary>
        /// Created once, when the class is first used; the private constructor keeps this as the
        /// only instance.
        /// </summary>
        public static readonly TurtleConsts Instance = new TurtleConsts();

        private TurtleConsts()
        {
        }

        public DeviceTypesNames DeviceTypesNames { get; } = new DeviceTypesNames();
    }

    /// <summary>
    /// Display name of each device type.
    /// </summary>
    public sealed class DeviceTypesNames
    {
        private static readonly Dictionary<DevType, string> Names = new Dictionary<DevType, string>
        {
            { DevType.DEV_UNKNOWN, "Unknown device" },
            { DevType.DEV_MINISERIES, "Mini series" },
            { DevType.DEV_MULTILOGGER, "Multilogger" },
            { DevType.DEV_RSLOGGER, "RS logger" },
            { DevType.DEV_XPORT, "XPort" },
            { DevType.DEV_COMMETER, "Commeter" },
            { DevType.DEV_ULOGGER, "U-Logger" },
            { DevType.DEV_MSP_BOOTLOADER, "MSP bootloader" },
            { DevType.DEV_SGX_SENSOR, "SGX sensor" },
            { DevType.DEV_LORA_SENSOR, "LoRa sensor" },
            { DevType.DEV_FLASH_MONITOR, "Flash monitor" },
            { DevType.DEV_WEBSENSOR2, "WebSensor2" },
        };

        public string DevTypeToName(DevType devType)
        {
            string name;
            // A value not in the table, such as (DevType)99, gives Enum.ToString's result, here
            // "99". Every DevType member has an entry.
            return Names.TryGetValue(devType, out name) ? name : devType.ToString();
        }
    }
}
