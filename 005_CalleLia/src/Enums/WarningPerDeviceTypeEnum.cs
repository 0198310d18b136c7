/*
 * Device warning kinds numbered from 1, so the default value 0 matches no member.
 */
namespace CalleLia.Enums {
	public enum WarningPerDeviceTypeEnum {
		SIGFOX_BATTERY = 1,
		IS_OFFLINE,
		ERROR_ON_ANY_CHANNEL_COMPUTED_NO_ASTATE,
		ULOGGER_BATTERY_LOW,
		ULOGGER_BATTER_CRITIC,
		ULOGGER_MEM_OCCUPANCY,
		ULOGGER_SYS_FAILURE,
		WIFISENSOR_SYS_FAILURE,
		CALIB_EXPIR,
		MS_SYS_FAILURE,
		WEBSENSOR2_SYS_FAILURE
	}
}
