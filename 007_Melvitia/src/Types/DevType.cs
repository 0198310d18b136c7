/*
 * Device kinds; each ident record returns one, and DeviceTypesNames gives each a display name.
 */
namespace Melvitia.Types
{
    public enum DevType
    {
        DEV_UNKNOWN,
        DEV_MINISERIES,
        DEV_MULTILOGGER,
        DEV_RSLOGGER,
        DEV_XPORT,
        DEV_COMMETER,
        DEV_ULOGGER,
        DEV_MSP_BOOTLOADER,
        DEV_SGX_SENSOR,
        DEV_LORA_SENSOR,
        DEV_FLASH_MONITOR,
        DEV_WEBSENSOR2
    }
}
