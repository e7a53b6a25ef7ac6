/*
 * Contract for building a login response for an authenticated ApplicationUser.
 */
using RemoteWorkerMonitoringSystem.Server.DTOs.Auth;
using RemoteWorkerMonitoringSystem.Server.Models;

namespace RemoteWorkerMonitoringSystem.Server.Services.Auth;

public interface ITokenService
{
    Task<LoginResponse> CreateLoginResponseAsync(ApplicationUser user);
}
