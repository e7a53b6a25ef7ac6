/*
 * Login result: the bearer token and its UTC expiry.
 */
namespace RemoteWorkerMonitoringSystem.Server.DTOs.Auth;

public record LoginResponse(string AccessToken, DateTime ExpiresAtUtc);
