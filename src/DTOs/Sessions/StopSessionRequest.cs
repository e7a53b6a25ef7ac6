/*
 * Optional UTC stop time sent when a work session is stopped.
 */
namespace RemoteWorkerMonitoringSystem.Server.DTOs.Sessions;

public record StopSessionRequest(DateTime? StoppedAtUtc);
