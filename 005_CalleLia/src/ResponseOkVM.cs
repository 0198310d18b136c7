/*
 * A success response carrying only a message string, set at construction.
 */
namespace CalleLia
{
    public class ResponseOkVM
    {
        public string Message { get; set; }

        public ResponseOkVM(string message)
        {
            Message = message;
        }
    }
}
