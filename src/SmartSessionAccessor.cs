/*
 * Validates a token, stores its claims per caller and reads them back for SmartSession. Set
 * extracts the audience, client, user, roles, permissions, impersonation and session ids. With an
 * HTTP context they go into the ASP.NET Core session as JSON; otherwise they go into static
 * AsyncLocal slots that follow the current async call chain. Every getter picks its store by the
 * same test, so Set and the reads must run under the same kind of context.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using WelsaDex.Session.Extensions;
using WelsaDex.Session.Handlers;

namespace WelsaDex.Session;

public interface ISmartSessionContextAccessor
{
    /// <summary>
    /// Internal members let only this assembly read the raw values; outside callers can only call
    /// Set.
    /// </summary>
    internal string AccessToken { get; }
    internal string AudienceId { get; }
    internal string ClientId { get; }
    internal string UserId { get; }
    internal string[] Roles { get; }
    internal string[] Permissions { get; }
    internal string AppId { get; }
    internal string ImpersonatedAdminId { get; }
    internal string SessionId { get; }
    SmartSessionContextAccessor Set(string jwt, string appId);
}

public sealed class SmartSessionContextAccessor : ISmartSessionContextAccessor, IDisposable
{
    /// <summary>
    /// All instances share these static slots, but each async flow sees its own values; a value set
    /// inside an awaited method does not flow back to its caller.
    /// </summary>
    private static AsyncLocal<string> _accessToken = new AsyncLocal<string>();
    private static AsyncLocal<string> _audienceId = new AsyncLocal<string>();
    private static AsyncLocal<string> _clientId = new AsyncLocal<string>();
    private static AsyncLocal<string> _userId = new AsyncLocal<string>();
    private static AsyncLocal<string[]> _roles = new AsyncLocal<string[]>();
    private static AsyncLocal<string[]> _permissions = new AsyncLocal<string[]>();
    private static AsyncLocal<string> _appId = new AsyncLocal<string>();
    private static AsyncLocal<string> _impersonatedAdminId = new AsyncLocal<string>();
    private static AsyncLocal<string> _sessionId = new AsyncLocal<string>();

    private readonly IJwtHandler _jwtHandler;
    private readonly IHttpContextAccessor? _httpContextAccessor;

    public SmartSessionContextAccessor
    (IJwtHandler jwtHandler, IHttpContextAccessor? httpContextAccessor)
    {
        _jwtHandler = jwtHandler;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// This is re-evaluated on each read, so values stored outside a request are invisible inside
    /// one, and the reverse.
    /// </summary>
    private bool IsHttpContext => _httpContextAccessor?.HttpContext is not null;

    public string AccessToken => IsHttpContext ? GetKey<string>(Constants.Session.CONST_ACCESS_TOKEN) : _accessToken.Value;
    public string AudienceId => IsHttpContext ? GetKey<string>(Constants.Session.CONST_AUDIENCE_ID) : _audienceId.Value;
    public string ClientId => IsHttpContext ? GetKey<string>(Constants.Session.CONST_CLIENT_ID) : _clientId.Value;
    public string UserId => IsHttpContext ? GetKey<string>(Constants.Session.CONST_USER_ID) : _userId.Value;
    public string[] Roles => IsHttpContext ? GetKey<string[]>(Constants.Session.CONST_USER_ROLES) : _roles.Value;
    public string[] Permissions => IsHttpContext ? GetKey<string[]>(Constants.Session.CONST_USER_PERMISSIONS) : _permissions.Value;
    public string AppId => IsHttpContext ? GetKey<string>(Constants.Session.CONST_APP_ID) : _appId.Value;
    public string ImpersonatedAdminId => IsHttpContext ? GetKey<string>(Constants.Session.CONST_IMPERSONATED_ADMIN_ID) : _impersonatedAdminId.Value;
    public string SessionId => IsHttpContext ? GetKey<string>(Constants.Session.CONST_SESSION_ID) : _sessionId.Value;

    public SmartSessionContextAccessor Set(string? jwt, string appId)
    {
        Dispose();

        // A null or empty token skips validation and leaves earlier values in place.
        if (string.IsNullOrEmpty(jwt))
        {
            return this;
        }

        SetContext(jwt, appId);

        return this;
    }

    private void SetContext(string jwt, string appId)
    {
        // A null payload leaves every derived value null; for each claim type only the first claim
        // is used.
        var payload = _jwtHandler.ValidateJwt(jwt);
        var audienceId = payload?.FirstOrDefault(c => c.Type == "aud")?.Value;
        var clientId = payload?.FirstOrDefault(c => c.Type == "client_id")?.Value;
        var userId = payload?.FirstOrDefault(c => c.Type == "user_id")?.Value;
        // Roles come from one comma-joined claim matched by the ClaimTypes.Role URI, so
        // "admin,editor" becomes [admin, editor] with no trimming.
        var roles = payload
            ?.FirstOrDefault(claim =>
                claim.Type == ClaimTypes.Role)?.Value
            ?.Split(",");
        var permissions = payload?.FirstOrDefault(claim => claim.Type == "permissions")?.Value?.Split(",");
        var impersonatedAdminId = payload?.FirstOrDefault(c => c.Type == "impersonated_admin_id")?.Value;
        var sessionId = payload?.FirstOrDefault(c => c.Type == "session_id")?.Value;

        // Null values are written as well; they serialize as JSON null and read back as null.
        if (IsHttpContext)
        {
            SetKey(Constants.Session.CONST_ACCESS_TOKEN, jwt);
            SetKey(Constants.Session.CONST_AUDIENCE_ID, audienceId);
            SetKey(Constants.Session.CONST_CLIENT_ID, clientId);
            SetKey(Constants.Session.CONST_USER_ID, userId);
            SetKey(Constants.Session.CONST_USER_ROLES, roles);
            SetKey(Constants.Session.CONST_USER_PERMISSIONS, permissions);
            SetKey(Constants.Session.CONST_APP_ID, appId);
            SetKey(Constants.Session.CONST_IMPERSONATED_ADMIN_ID, impersonatedAdminId);
            SetKey(Constants.Session.CONST_SESSION_ID, sessionId);
            return;
        }

        // This assignment affects only the current flow and any flows it later starts.
        _accessToken.Value = jwt;
        _audienceId.Value = audienceId;
        _clientId.Value = clientId;
        _userId.Value = userId;
        _roles.Value = roles;
        _permissions.Value = permissions;
        _appId.Value = appId;
        _impersonatedAdminId.Value = impersonatedAdminId;
        _sessionId.Value = sessionId;
    }

    /// <summary>
    /// Callers check IsHttpContext first; the session itself needs UseSession in the pipeline or
    /// accessing it throws.
    /// </summary>
    private void SetKey(string key, object value)
    {
        _httpContextAccessor!.HttpContext!.Session.Set(key, value);
    }

    /// <summary>
    /// Unset keys read back as null through default(T).
    /// </summary>
    private T GetKey<T>(string key)
    {
        return _httpContextAccessor!.HttpContext!.Session.Get<T>(key);
    }

    public void Dispose()
    {
    }
}
