// Stand-in for Proyecto26's RestClient for Unity: the rejection of a request that failed on the
// network (StatusCode 0) or got an HTTP status of 400 or more (Response keeps the server's body).
using System;

namespace Proyecto26
{
    public class RequestException : Exception
    {
        public RequestException(string message, long statusCode, string response)
            : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }

        /// <summary>The HTTP status, or 0 when no reply came.</summary>
        public long StatusCode { get; private set; }

        /// <summary>The body the server replied with (its error message), or null when no reply came.</summary>
        public string Response { get; private set; }
    }
}
