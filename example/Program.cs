/*
 * Runs a sample web app: settings bound from the SmartSession section, SmartSessionException
 * turned into plain responses, a session loaded from a Bearer token and AppId header, and the
 * session returned at /session.
 */
using WelsaDex.Session;
using WelsaDex.Session.Exceptions;
using WelsaDex.Session.Extensions;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton(builder.Configuration.GetSection("SmartSession").Get<SmartSessionSettings>()!);
builder.Services.AddSmartSession();

var app = builder.Build();

// Placed ahead of the session middleware so exceptions thrown later in the pipeline become their
// own status, content type and message.
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (SmartSessionException e)
    {
        context.Response.StatusCode = e.StatusCode;
        context.Response.ContentType = e.ContentType;
        await context.Response.WriteAsync(e.Message);
    }
});

app.UseSmartSession();

app.Use(async (context, next) =>
{
    var authorization = context.Request.GetHeaderValue("Authorization");
    if (authorization.StartsWith("Bearer "))
    {
        context.RequestServices.GetRequiredService<ISmartSessionContextAccessor>()
            .Set(authorization["Bearer ".Length..], context.Request.GetHeaderValue("AppId"));
    }

    await next();
});

app.MapGet("/session", (ISmartSession session, string? roles, string? apps) =>
{
    var context = session.Context;
    context.Authorized();
    // Roles and apps are optional comma-separated query values; one matching entry passes, a miss
    // throws.
    if (roles != null) context.Authorized(roles);
    if (apps != null) context.AuthorizedApp(apps);
    return context;
});

app.Run();
