/*
 * Record linked to a work session through its WorkSessionId.
 */
namespace RemoteWorkerMonitoringSystem.Server.Models;

public class ActivitySnapshot
{
    public Guid Id { get; set; }
    public Guid WorkSessionId { get; set; }
}
