/*
 * Maps each ErrorCodeEnum value to a fixed English sentence for display, so callers such as
 * ErrorDetailVM.UserMessage get readable text when no custom message was set. Values without a
 * case of their own fall back to the enum's own text.
 */
namespace CalleLia
{
    public static class ErrorCodeEnumStr
    {
        /// <summary>
        /// A pure lookup with no state: the same input always gives the same string, and no input
        /// makes it throw.
        /// </summary>
        public static string EnumToString(ErrorCodeEnum errorCodeEnum)
        {
            switch (errorCodeEnum)
            {
                case ErrorCodeEnum.NOT_FOUND_DB:
                    return "Not found in database.";
                case ErrorCodeEnum.INSUFFICIENT_RIGHTS:
                    return "You have insufficient rights.";
                case ErrorCodeEnum.USER_NOT_FOUND:
                    return "User not found.";
                case ErrorCodeEnum.ORG_NOT_FOUND:
                    return "Organization not found.";
                case ErrorCodeEnum.DEV_NOT_FOUND:
                    return "Device not found.";
                case ErrorCodeEnum.INVALID_DATA:
                    return "Invalid data.";
                case ErrorCodeEnum.ALARM_PROFILE:
                    return "Error occurred during working with alarm profile.";
                case ErrorCodeEnum.CANNOT_ERASE_CONF:
                    return "Can not erase configuration.";
                case ErrorCodeEnum.ERROR_OCCURRED:
                    return "Error occurred.";
                case ErrorCodeEnum.EXISTED_GUID:
                    return "Error occurred during generating guid.";
                case ErrorCodeEnum.DEV_EXPIRED:
                    return "Device subscription expired.";
                case ErrorCodeEnum.DEV_NO_DATA_ARRIVED_YET:
                    return "Device data have not arrived yet.";
                case ErrorCodeEnum.DATA_CANNOT_OVERWRITTEN:
                    return "Data can not overwritten.";
                case ErrorCodeEnum.OPERATION_NOT_ALLOWED:
                    return "Operation do not allowed.";
                case ErrorCodeEnum.NOT_IMPLEMENTED:
                    return "Function is not implemented yet.";
                case ErrorCodeEnum.ENOUGH_CREDIT:
                    return "You don't have enough credit.";
                case ErrorCodeEnum.RECORD_EXISTS:
                    return "This record exists.";
                case ErrorCodeEnum.NOT_SUPPORTED_FOR_DEVICE_SERIE:
                    return "Funcion is not supported for this device type.";
                // Any value not listed above, including a number that names no member, goes
                // through Enum.ToString. That yields the member name for a named value and the
                // bare number, such as "42", for one that names none, so the result is never
                // empty.
                default:
                    return errorCodeEnum.ToString();
            }
        }
    }
}
