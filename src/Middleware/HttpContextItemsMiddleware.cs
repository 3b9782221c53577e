/*
 * Middleware that writes a fixed marker into each request's Items under a shared static key, then
 * passes control to the next component.
 */
using Microsoft.AspNetCore.Http;

namespace WelsaDex.Session.Middleware;

public class HttpContextItemsMiddleware
{
    public static readonly object HttpContextItemsMiddlewareKey = new object();
    private readonly RequestDelegate _next;

    public HttpContextItemsMiddleware(RequestDelegate next)
    {
        _next = next;
    }
    
    public async Task Invoke(HttpContext httpContext)
    {
        httpContext.Items[HttpContextItemsMiddlewareKey] = "K-9";
        await _next.Invoke(httpContext);
    }
}
