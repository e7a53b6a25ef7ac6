/*
 * Exchanges an email and password for a signed access token. The user is looked up through
 * Identity's UserManager and the password is checked against the stored hash. Only when both
 * succeed is the user passed to the token service, which builds the response body.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.Data;
using Microsoft.AspNetCore.Mvc;
using RemoteWorkerMonitoringSystem.Server.DTOs.Auth;
using RemoteWorkerMonitoringSystem.Server.Models;
using RemoteWorkerMonitoringSystem.Server.Services.Auth;

namespace RemoteWorkerMonitoringSystem.Server.Controllers;

[ApiController]
[Route("api/[controller]")]
public class AuthController : ControllerBase
{
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly ITokenService _tokenService;

    public AuthController(UserManager<ApplicationUser> userManager, ITokenService tokenService)
    {
        _userManager = userManager;
        _tokenService = tokenService;
    }

    [HttpPost("login")]
    public async Task<ActionResult<LoginResponse>> Login(LoginRequest request)
    {
        var user = await _userManager.FindByEmailAsync(request.Email);
        // An unknown email and a wrong password both get the same bare 401.
        if (user is null || !await _userManager.CheckPasswordAsync(user, request.Password))
        {
            return Unauthorized();
        }

        return Ok(await _tokenService.CreateLoginResponseAsync(user));
    }
}
