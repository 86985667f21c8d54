/*
 * Describes a failed API call by its HTTP status, an optional app-specific code and a message. The
 * two-argument constructor leaves AppCode at 0, and ToString joins all three values.
 */
using System.Net;

namespace Sy
{
    public class SyApiError
    {
        public SyApiError(HttpStatusCode code, string message)
        {
            this.Code = code;
            this.Message = message;
        }
        public SyApiError(int appCode, HttpStatusCode code, string message)
        {
            this.AppCode = appCode;
            this.Code = code;
            this.Message = message;
        }

        public HttpStatusCode Code { get; protected set; }
        public int AppCode { get; protected set; }
        public string Message { get; protected set; }

        public override string ToString()
        {
            return "AppCode:" + AppCode
                + " Code:" + Code
                + " Message:" + Message;
        }
    }
}
