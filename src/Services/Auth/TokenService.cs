/*
 * Builds the login response by issuing a JWT signed with HMAC-SHA256 that is valid for one hour.
 * Issuer, audience and signing key come from the Authentication:Schemes:Bearer configuration
 * section. The parameterless AddJwtBearer setup reads that same section when it validates tokens.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using RemoteWorkerMonitoringSystem.Server.DTOs.Auth;
using RemoteWorkerMonitoringSystem.Server.Models;

namespace RemoteWorkerMonitoringSystem.Server.Services.Auth;

public class TokenService : ITokenService
{
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly IConfiguration _configuration;

    public TokenService(UserManager<ApplicationUser> userManager, IConfiguration configuration)
    {
        _userManager = userManager;
        _configuration = configuration;
    }

    public async Task<LoginResponse> CreateLoginResponseAsync(ApplicationUser user)
    {
        var bearer = _configuration.GetSection("Authentication:Schemes:Bearer");
        // The first configured signing key must be present and Base64-encoded; its decoded bytes
        // become the symmetric key.
        var key = new SymmetricSecurityKey(Convert.FromBase64String(bearer["SigningKeys:0:Value"]!));
        // One instant sets both the token's expiry and the returned ExpiresAtUtc, so the two
        // always agree.
        var expiresAtUtc = DateTime.UtcNow.AddHours(1);
        var accessToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = bearer["ValidIssuer"],
            Audience = bearer["ValidAudience"],
            Claims = new Dictionary<string, object>
            {
                [ClaimTypes.NameIdentifier] = user.Id,
                [ClaimTypes.Email] = user.Email!,
                [ClaimTypes.Name] = user.UserName!,
                [ClaimTypes.Role] = await _userManager.GetRolesAsync(user)
            },
            Expires = expiresAtUtc,
            SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
        });

        return new LoginResponse(accessToken, expiresAtUtc);
    }
}
