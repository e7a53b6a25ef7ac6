/*
 * Audit entry recording who took which action on which target, and when in UTC.
 */
namespace RemoteWorkerMonitoringSystem.Server.Models;

public class AuditLog
{
    public int Id { get; set; }
    public DateTime OccurredAtUtc { get; set; }
    public required string ActorId { get; set; }
    public required string ActorEmail { get; set; }
    public required string Action { get; set; }
    public required string TargetId { get; set; }
}
