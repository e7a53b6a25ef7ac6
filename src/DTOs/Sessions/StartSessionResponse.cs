/*
 * Body returned when a work session starts: its id and UTC start.
 */
namespace RemoteWorkerMonitoringSystem.Server.DTOs.Sessions;

public class StartSessionResponse
{
    public Guid SessionId { get; set; }
    public DateTime StartedAtUtc { get; set; }
}
