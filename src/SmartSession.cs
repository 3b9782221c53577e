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
            var memoryAccessor = scope.ServiceProvider.GetRequiredService<ISmartSessionContextAccessor>();

            if (memoryAccessor.SessionId == null)
            {
                return new SessionContext();
            }

            return new SessionContext
            {
                AccessToken = memoryAccessor.AccessToken,
                AudienceId = memoryAccessor.AudienceId,
                ClientId = memoryAccessor.ClientId,
                UserId = memoryAccessor.UserId,
                Roles = memoryAccessor.Roles,
                Permissions = memoryAccessor.Permissions,
                AppId = memoryAccessor.AppId,
                ImpersonatedAdminId = memoryAccessor.ImpersonatedAdminId,
                SessionId = memoryAccessor.SessionId
            };
        }
    }
}
