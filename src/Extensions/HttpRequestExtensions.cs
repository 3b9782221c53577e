/*
 * Reads a request header as a single string, or an empty string when the header is absent.
 */
using Microsoft.AspNetCore.Http;

namespace WelsaDex.Session.Extensions;

public static class HttpRequestExtensions
{
    public static string GetHeaderValue(this HttpRequest request, string key)
    {
        if (request.Headers[key].Count > 0)
        {
            // Several values convert to one comma-joined string.
            return request.Headers[key];
        }

        return string.Empty;
    }
}
