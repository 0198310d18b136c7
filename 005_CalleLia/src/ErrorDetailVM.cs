/*
 * Carries one error's code, a user-facing message, an internal message and a flag telling whether
 * to notify. Both messages fall back to text derived from the code when they were never set or
 * were set empty. The constructors chain, each one adding a field to the one before.
 */
namespace CalleLia
{
    public class ErrorDetailVM
    {
        private string innerMessage;

        private string userMessage;

        public bool Notify { get; set; }

        public ErrorCodeEnum ErrorCode { get; set; }

        /// <summary>
        /// Falls back to ErrorCodeEnumStr when the stored text is null or an empty string, so
        /// assigning an empty string restores the default; for example, DEV_NOT_FOUND reads "Device
        /// not found.".
        /// </summary>
        public string UserMessage
        {
            get
            {
                if (string.IsNullOrEmpty(userMessage))
                {
                    return ErrorCodeEnumStr.EnumToString(ErrorCode);
                }
                return userMessage;
            }
            set
            {
                userMessage = value;
            }
        }

        /// <summary>
        /// Falls back to the enum member's name, e.g. "DEV_NOT_FOUND", so ToString and callers
        /// never see an empty inner message.
        /// </summary>
        public string InnerMessage
        {
            get
            {
                if (string.IsNullOrEmpty(innerMessage))
                {
                    return ErrorCode.ToString();
                }
                return innerMessage;
            }
            set
            {
                innerMessage = value;
            }
        }

        public ErrorDetailVM()
        {
        }

        public ErrorDetailVM(ErrorCodeEnum errorCode, bool notify = true)
        {
            ErrorCode = errorCode;
            Notify = notify;
        }

        public ErrorDetailVM(ErrorCodeEnum errorCode, string userMsg, bool notify = true)
            : this(errorCode, notify)
        {
            UserMessage = userMsg;
        }

        public ErrorDetailVM(ErrorCodeEnum errorCode, string userMsg, string innerMsg, bool notify = true)
            : this(errorCode, userMsg, notify)
        {
            InnerMessage = innerMsg;
        }

        public override string ToString()
        {
            return $"Notify: {Notify},\r\nErrorCode: {ErrorCode},\r\nUserMessage: {UserMessage},\r\nInnerMessage: {InnerMessage}";
        }
    }
}
