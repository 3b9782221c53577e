/*
 * Holds one snapshot of session values, filled by SmartSession through init setters, and checks
 * roles and apps against it. List arguments are split on commas without trimming, so "admin, user"
 * yields " user", which matches no role. Each Is* method returns false where the matching
 * Authorized* method throws a 401 SmartSessionException.
 */
using System.Net;
using WelsaDex.Session.Exceptions;

namespace WelsaDex.Session;

public class SessionContext : ISessionContext
{
    public string AccessToken { get; init; }
    public string AudienceId { get; init; }
    public string ClientId { get; init; }
    public string UserId { get; init; }
    public string[] Roles { get; init; }
    public string[] Permissions { get; init; }
    public string AppId { get; init; }
    public string ImpersonatedAdminId { get; init; }
    public string SessionId { get; init; }

    /// <summary>
    /// Only this assembly can create instances, which SmartSession does.
    /// </summary>
    internal SessionContext()
    {
    }

    public bool IsAuthorized()
    {
        // Only presence matters, so an empty Roles array still passes.
        if (UserId == null || Roles == null)
        {
            return false;
        }

        return true;
    }

    public bool IsAuthorized(string roles)
    {
        var roleList = roles.Split(",");

        // Passes when any held role exactly matches any listed one. For example, Roles [editor]
        // with "admin,editor" passes.
        if (Roles is not { } r || !r.Any(roleList.Contains))
        {
            return false;
        }

        return true;
    }

    public bool IsAuthorizedApp(string apps)
    {
        var appList = apps.Split(",");

        // A null AppId never matches, because Split yields no null entries.
        if (appList.Any(r => r == AppId) is false)
        {
            return false;
        }

        return true;
    }

    public void Authorized()
    {
        if (UserId == null || Roles == null)
        {
            throw new SmartSessionException(HttpStatusCode.Unauthorized, "Unauthorized");
        }
    }

    public void Authorized(string roles)
    {
        if (UserId == null || Roles == null)
        {
            throw new SmartSessionException(HttpStatusCode.Unauthorized, "Unauthorized");
        }

        var roleList = roles.Split(",");

        if (Roles is not { } r || !r.Any(roleList.Contains))
        {
            throw new SmartSessionException(HttpStatusCode.Unauthorized, "Unauthorized");
        }
    }

    public void AuthorizedApp(string apps)
    {
        var appList = apps.Split(",");

        if (appList == null)
        {
            throw new SmartSessionException(HttpStatusCode.Unauthorized, "Unauthorized app");
        }

        if (appList.Any(r => r == AppId) is false)
        {
            throw new SmartSessionException(HttpStatusCode.Unauthorized, "Unauthorized app");
        }
    }
}
