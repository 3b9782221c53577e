/*
 * Adds HttpContextItemsMiddleware to the pipeline; UseSmartSession calls it after enabling
 * session.
 */
using Microsoft.AspNetCore.Builder;

namespace WelsaDex.Session.Middleware;

public static class HttpContextItemsMiddlewareExtensions
{
    public static IApplicationBuilder UseHttpContextItemsMiddleware
        (this IApplicationBuilder app)
    {
        return app.UseMiddleware<HttpContextItemsMiddleware>();
    }
}
