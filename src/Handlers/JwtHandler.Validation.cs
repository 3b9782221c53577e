/*
 * Checks a JWT's signature against the handler's key, plus its audience and lifetime but not its
 * issuer, and returns its claims or null.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;

namespace WelsaDex.Session.Handlers;

public partial class JwtHandler
{
    public IEnumerable<Claim> ValidateJwt(string jwt)
    {
        var parameters = new TokenValidationParameters
        {
            IssuerSigningKey = new SymmetricSecurityKey(SecurityKey()),
            ValidAudience = _settings.Audience,
            ValidateIssuer = false
        };

        try
        {
            return new JwtSecurityTokenHandler().ValidateToken(jwt, parameters, out _).Claims;
        }
        catch (Exception e) when (e is ArgumentException or SecurityTokenException)
        {
            return null!;
        }
    }
}
