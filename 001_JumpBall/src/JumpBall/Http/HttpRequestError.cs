namespace JumpBall.Http
{
    /// <summary>
    /// A failed backend call: the HTTP status (0 when no reply came) and the reply's "error_code"
    /// (0 when absent).
    /// </summary>
    public class HttpRequestError
    {
        public int ResponseCode;
        public int ErrorCode;

        public HttpRequestError(int responseCode, int errorCode)
        {
            ResponseCode = responseCode;
            ErrorCode = errorCode;
        }
    }
}
