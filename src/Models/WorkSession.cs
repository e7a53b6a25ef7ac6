/*
 * One clock-in period for an employee; a null StoppedAtUtc means it is still open.
 */
namespace RemoteWorkerMonitoringSystem.Server.Models;

public class WorkSession
{
    public Guid Id { get; set; }
    public required string EmployeeId { get; set; }
    public DateTime StartedAtUtc { get; set; }
    public DateTime? StoppedAtUtc { get; set; }
    public List<ActivitySnapshot> ActivitySnapshots { get; set; } = [];
}
