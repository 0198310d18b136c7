/*
 * Wraps one ErrorDetailVM as an error response. Each coded constructor creates its detail with
 * notify true, unless the four-argument one is told otherwise.
 */
namespace CalleLia
{
    public class ResponseErrorVM
    {
        public ErrorDetailVM ErrorDetail { get; set; }

        public ResponseErrorVM()
        {
        }

        public ResponseErrorVM(ErrorDetailVM errorDetail)
        {
            ErrorDetail = errorDetail;
        }

        public ResponseErrorVM(ErrorCodeEnum errorCode)
        {
            ErrorDetail = new ErrorDetailVM(errorCode, notify: true);
        }

        public ResponseErrorVM(ErrorCodeEnum errorCode, string userMsg)
        {
            ErrorDetail = new ErrorDetailVM(errorCode, userMsg, notify: true);
        }

        /// <summary>
        /// A call with one or two arguments binds to the shorter overloads above, because C#
        /// prefers a candidate that needs no omitted optional parameters. This one is reached only
        /// when innerMsg or notify is passed.
        /// </summary>
        public ResponseErrorVM(ErrorCodeEnum errorCode, string userMsg = null, string innerMsg = null, bool notify = true)
        {
            ErrorDetail = new ErrorDetailVM(errorCode, userMsg, innerMsg, notify);
        }

        public override string ToString()
        {
            string str = "ErrorDetail: ";
            if (ErrorDetail == null)
            {
                str += "null";
            }
            else
            {
                str += ErrorDetail.ToString();
            }
            return str;
        }
    }
}
