/*
 * Tests the session library end to end: tokens are minted and signed locally, fed through the
 * context accessor inside and outside an HTTP request, validated directly by the JWT handler, and
 * checked against role and app lists. One shared settings object provides tenant, audience and
 * secret, so tokens made from the same values validate, while changing the secret, tenant,
 * audience or expiry makes them fail.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using WelsaDex.Session;
using WelsaDex.Session.Exceptions;
using WelsaDex.Session.Extensions;
using WelsaDex.Session.Handlers;
using WelsaDex.Session.Middleware;

namespace Security.Tests;

public class SmartSessionTests
{
    private static readonly SmartSessionSettings Settings = new() { Tenant = "t", Audience = "a", Secret = "11111111-2222-3333-4444-555555555555" };

    /// <summary>
    /// The signing key is built from secret, tenant and the settings audience; the audience
    /// argument only changes the token's aud claim, so Token(audience: "x") fails on audience, not
    /// on signature. The token is valid from minutes-60 to minutes from now: minutes 5 gives an
    /// hour-long window ending in five minutes.
    /// </summary>
    private static string Token(string secret = "11111111-2222-3333-4444-555555555555", string tenant = "t", string audience = "a", int minutes = 5, bool sessionId = true)
    {
        var claims = new List<Claim>
        {
            new("client_id", "c"), new("user_id", "u"), new("role", "admin,user"),
            new("permissions", "read,write"), new("impersonated_admin_id", "i")
        };
        if (sessionId) claims.Add(new("session_id", "s"));
        var key = new SymmetricSecurityKey(Encoding.ASCII.GetBytes($"{secret}-{tenant}-{Settings.Audience}"));
        var now = DateTime.UtcNow;
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, audience, claims,
            now.AddMinutes(minutes - 60), now.AddMinutes(minutes), new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));
    }

    private static ServiceProvider Services() =>
        new ServiceCollection().AddSingleton(Settings).AddSmartSession().BuildServiceProvider();

    /// <summary>
    /// Stores the token in a scope that is then disposed, and reads the context from the root
    /// provider, so the stored session must outlive that scope.
    /// </summary>
    private static ISessionContext Context(string token)
    {
        var services = Services();
        using (var scope = services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<ISmartSessionContextAccessor>().Set(token, "web");
        }
        return services.GetRequiredService<ISmartSession>().Context;
    }

    /// <summary>
    /// Joins nine fields with '|', treating null role and permission lists as empty, so a context
    /// with nothing set prints eight bars.
    /// </summary>
    private static string Describe(ISessionContext c) => string.Join("|", c.AccessToken, c.AudienceId, c.ClientId,
        c.UserId, string.Join(",", c.Roles ?? []), string.Join(",", c.Permissions ?? []), c.AppId, c.ImpersonatedAdminId, c.SessionId);

    private static void Refused(Action check, string message)
    {
        var e = Assert.Throws<SmartSessionException>(check);
        Assert.Equal((401, "text/plain", message), (e.StatusCode, e.ContentType, e.Message));
    }

    [Fact]
    public async Task InRequest_SessionCookieCarriesContextToNextRequest()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddSingleton(Settings).AddSmartSession();
        await using var app = builder.Build();
        app.UseSmartSession();
        app.Run(async http =>
        {
            var jwt = http.Request.GetHeaderValue("token");
            if (jwt != "") http.RequestServices.GetRequiredService<ISmartSessionContextAccessor>().Set(jwt, "web");
            var context = http.RequestServices.GetRequiredService<ISmartSession>().Context;
            await http.Response.WriteAsync(Describe(context) + "|" + http.Items[HttpContextItemsMiddleware.HttpContextItemsMiddlewareKey]);
        });
        await app.StartAsync();
        var client = app.GetTestClient();
        var token = Token();
        var expected = $"{token}|a|c|u|admin,user|read,write|web|i|s|K-9";

        var first = new HttpRequestMessage(HttpMethod.Get, "/");
        first.Headers.Add("token", token);
        var response = await client.SendAsync(first);
        Assert.Equal(expected, await response.Content.ReadAsStringAsync());

        var second = new HttpRequestMessage(HttpMethod.Get, "/");
        // Sends only the name=value part of the single Set-Cookie and no token header, so the
        // handler skips Set and the identical output must come from the cookie.
        second.Headers.Add("Cookie", response.Headers.GetValues("Set-Cookie").Single().Split(';')[0]);
        Assert.Equal(expected, await (await client.SendAsync(second)).Content.ReadAsStringAsync());
    }

    [Fact]
    public void OutsideRequest_ContextComesFromAsyncLocal_OnlyWithSessionId()
    {
        Assert.Equal("||||||||", Describe(Context("")));
        Assert.Equal("||||||||", Describe(Context(Token(sessionId: false))));
        var token = Token();
        Assert.Equal($"{token}|a|c|u|admin,user|read,write|web|i|s", Describe(Context(token)));
    }

    [Fact]
    public void ValidateJwt_ReturnsClaims_OrNullWhenInvalid()
    {
        var handler = Services().GetRequiredService<IJwtHandler>();
        var claims = handler.ValidateJwt(Token());
        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "admin,user");
        Assert.Contains(claims, c => c.Type == "user_id" && c.Value == "u");

        // Each bad token breaks one thing: a different secret or tenant changes the signing key,
        // audience x fails audience checking, minutes -10 expired ten minutes ago, and the last is
        // not a JWT at all.
        foreach (var bad in new[] { Token(secret: "00000000-0000-0000-0000-000000000000"), Token(tenant: "x"), Token(audience: "x"), Token(minutes: -10), "not-a-jwt" })
        {
            Assert.Null(handler.ValidateJwt(bad));
        }
        // Constructing a handler with no Secret throws at once rather than on first validation.
        Assert.Throws<ArgumentNullException>(() => new JwtHandler(new SmartSessionSettings { Tenant = "t", Audience = "a" }));
    }

    [Fact]
    public void Checks_AnswerOnMatch_AndRefuseOnMiss()
    {
        var context = Context(Token());
        Assert.True(context.IsAuthorized());
        context.Authorized();
        // The token's roles are admin,user, so owner,admin passes on admin while owner alone
        // misses.
        Assert.True(context.IsAuthorized("owner,admin"));
        context.Authorized("owner,admin");
        Assert.True(context.IsAuthorizedApp("mobile,web"));
        context.AuthorizedApp("mobile,web");

        Assert.False(context.IsAuthorized("owner"));
        Refused(() => context.Authorized("owner"), "Unauthorized");
        Assert.False(context.IsAuthorizedApp("mobile"));
        Refused(() => context.AuthorizedApp("mobile"), "Unauthorized app");

        // Without session_id the context stays empty, so even the bare check refuses.
        var empty = Context(Token(sessionId: false));
        Assert.False(empty.IsAuthorized());
        Refused(empty.Authorized, "Unauthorized");
        Assert.False(empty.IsAuthorized("admin"));
        Refused(() => empty.Authorized("admin"), "Unauthorized");
    }

    [Fact]
    public void GetHeaderValue_GivesValue_OrEmpty()
    {
        var request = new DefaultHttpContext().Request;
        request.Headers["AppId"] = "web";
        // A missing header comes back as an empty string, not null.
        Assert.Equal(("web", ""), (request.GetHeaderValue("AppId"), request.GetHeaderValue("Authorization")));
    }
}
