/*
 * Error codes numbered from 0, so a default ErrorCodeEnum value is NOT_FOUND_DB rather than some
 * "no error" value.
 */
namespace CalleLia {
    public enum ErrorCodeEnum {
		NOT_FOUND_DB,
		INSUFFICIENT_RIGHTS,
		USER_NOT_FOUND,
		ORG_NOT_FOUND,
		DEV_NOT_FOUND,
		INVALID_DATA,
		ALARM_PROFILE,
		CANNOT_ERASE_CONF,
		ERROR_OCCURRED,
		EXISTED_GUID,
		DEV_EXPIRED,
		DEV_NO_DATA_ARRIVED_YET,
		DATA_CANNOT_OVERWRITTEN,
		OPERATION_NOT_ALLOWED,
		NOT_IMPLEMENTED,
		ENOUGH_CREDIT,
		RECORD_EXISTS,
		NOT_SUPPORTED_FOR_DEVICE_SERIE
	};
}
