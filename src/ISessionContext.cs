/*
 * A read-only snapshot of a caller's token values. IsAuthorized methods return a bool, while the
 * Authorized methods throw on failure; roles and apps arguments are comma-separated.
 */
namespace WelsaDex.Session;

public interface ISessionContext
{
    string AccessToken { get; init; }
    string AudienceId { get; init; }
    string ClientId { get; init; }
    string UserId { get; init; }
    string[] Roles { get; init; }
    string[] Permissions { get; init; }
    string AppId { get; init; }
    string ImpersonatedAdminId { get; init; }
    string SessionId { get; init; }
    bool IsAuthorized();
    bool IsAuthorized(string roles);
    bool IsAuthorizedApp(string apps);
    void Authorized();
    void Authorized(string roles);
    void AuthorizedApp(string apps);
}
