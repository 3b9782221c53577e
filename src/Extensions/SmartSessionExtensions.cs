/*
 * Registers and enables the smart session. AddSmartSession wires an in-memory distributed cache,
 * cookie session, the HTTP context accessor and the session services, and UseSmartSession adds the
 * session and items middleware to the pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using WelsaDex.Session.Handlers;
using WelsaDex.Session.Middleware;

namespace WelsaDex.Session.Extensions;

public static class SmartSessionExtensions
{
    public static IServiceCollection AddSmartSession(this IServiceCollection services)
    {
        services.AddDistributedMemoryCache();
        services.AddSession(options =>
        {
            // Session data expires after ten idle seconds, so stored claims vanish quickly between
            // requests.
            options.IdleTimeout = TimeSpan.FromSeconds(10);
            options.Cookie.HttpOnly = true;
            options.Cookie.IsEssential = true;
        });
        services.AddHttpContextAccessor();

        // The singleton SmartSession reaches the scoped accessor through a new scope on each read.
        services.AddSingleton<ISmartSession, SmartSession>();
        services.AddScoped<ISmartSessionContextAccessor, SmartSessionContextAccessor>();
        services.AddSingleton<IJwtHandler, JwtHandler>();
        return services;
    }

    public static IApplicationBuilder UseSmartSession(this IApplicationBuilder app)
    {
        app.UseSession();
        app.UseHttpContextItemsMiddleware();
        return app;
    }
}
