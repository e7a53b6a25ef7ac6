/*
 * EF Core context that combines Identity's user and role tables with work sessions and audit
 * entries, each set resolved through Set<T>().
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using RemoteWorkerMonitoringSystem.Server.Models;

namespace RemoteWorkerMonitoringSystem.Server.Data;

public class ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
    : IdentityDbContext<ApplicationUser>(options)
{
    public DbSet<WorkSession> WorkSessions => Set<WorkSession>();
    public DbSet<AuditLog> AuditLogs => Set<AuditLog>();
}
