/*
 * Exposes the current caller's session values to singleton consumers. Each read of Context opens a
 * new DI scope, resolves the scoped accessor and copies its values into a fresh SessionContext.
 * The accessor reads from the HTTP session or from async-local values, so the result reflects the
 * caller's request or flow rather than the scope.
 */
using Microsoft.Extensions.DependencyInjection;

namespace WelsaDex.Session;

public interface ISmartSession
{
    ISessionContext Context { get; }
}

public class SmartSession : ISmartSession
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public SmartSession(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public ISessionContext Context
    {
        get
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var contextAccessor = scope.ServiceProvider.GetRequiredService<ISmartSessionContextAccessor>();

            // Without a session id, an empty context is returned, and every check on it fails or
            // throws.
            if (contextAccessor.SessionId == null)
            {
                return new SessionContext();
            }

            return new SessionContext
            {
                AccessToken = contextAccessor.AccessToken,
                AudienceId = contextAccessor.AudienceId,
                ClientId = contextAccessor.ClientId,
                UserId = contextAccessor.UserId,
                Roles = contextAccessor.Roles,
                Permissions = contextAccessor.Permissions,
                AppId = contextAccessor.AppId,
                ImpersonatedAdminId = contextAccessor.ImpersonatedAdminId,
                SessionId = contextAccessor.SessionId
            };
        }
    }
}
