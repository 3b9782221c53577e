/*
 * Carries an HTTP status code and content type with a message; SessionContext throws it with 401
 * when a check fails.
 */
using System.Net;

namespace WelsaDex.Session.Exceptions;

public class SmartSessionException : Exception
{
    public int StatusCode { get; set; }
    public string ContentType { get; set; } = "text/plain";

    public SmartSessionException(HttpStatusCode statusCode, string message) : base(message)
    {
        this.StatusCode = (int)statusCode;
    }
}
