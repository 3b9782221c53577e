/*
 * Validates JWTs into claims for the session accessor, with key bytes built from the configured
 * secret, tenant and audience.
 */
using System.Text;

namespace WelsaDex.Session.Handlers;

public interface IJwtHandler
{
    IEnumerable<System.Security.Claims.Claim> ValidateJwt(string jwt);
}

public partial class JwtHandler : IJwtHandler
{
    private readonly SmartSessionSettings _settings;
    private readonly string? _tenant;

    public JwtHandler(SmartSessionSettings settings)
    {
        _settings = settings;
        _tenant = _settings.Tenant;
        // Construction fails on a null or empty secret.
        ArgumentException.ThrowIfNullOrEmpty(_settings.Secret);
    }

    private byte[] SecurityKey()
    {
        // Joined with hyphens, so a null tenant and audience with secret "s" give "s--".
        return Encoding.ASCII.GetBytes($"{_settings.Secret}-" +
                                       $"{_tenant}-" +
                                       $"{_settings.Audience}");
    }
}
