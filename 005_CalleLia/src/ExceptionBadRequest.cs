/*
 * An exception that carries a ResponseErrorVM for a bad-request reply, built either from a ready
 * response or from a bare code, plus a CanLog flag that defaults to false.
 */
namespace CalleLia
{
    public class ExceptionBadRequest : System.Exception
    {
        public ResponseErrorVM ResponseErrorVM { get; set; }

        public bool CanLog { get; }

        public ExceptionBadRequest(ResponseErrorVM aResponseErrorVM, bool canLog = false)
        {
            ResponseErrorVM = aResponseErrorVM;
            CanLog = canLog;
        }

        public ExceptionBadRequest(ErrorCodeEnum errorCode, bool canLog = false)
        {
            ResponseErrorVM = new ResponseErrorVM(errorCode);
            CanLog = canLog;
        }
    }
}
