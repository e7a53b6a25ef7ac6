/*
 * Tracks employee work sessions. A caller starts a session, later stops it, and lists their own
 * sessions with clocked-in minutes and capture counts, while Admin or HR can force-stop any
 * session. A session is open while its StoppedAtUtc is null: Start refuses to open a second one,
 * and both stop actions reject a session that is already stopped. Every caller-scoped action reads
 * the user id from the NameIdentifier claim and answers 401 when it is missing. Each write action
 * changes entities on the injected ApplicationDbContext and saves at its end.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RemoteWorkerMonitoringSystem.Server.Common;
using RemoteWorkerMonitoringSystem.Server.Data;
using RemoteWorkerMonitoringSystem.Server.DTOs.Sessions;
using RemoteWorkerMonitoringSystem.Server.Models;

namespace RemoteWorkerMonitoringSystem.Server.Controllers;

/// <summary>
/// The class-level Authorize requires an authenticated caller for every action. The role attributes
/// on single actions narrow this further, and MySessions has no role attribute.
/// </summary>
[ApiController]
[Authorize]
[Route("api/[controller]")]
public class SessionsController : ControllerBase
{
    private readonly ApplicationDbContext _dbContext;
    private readonly ILogger<SessionsController> _logger;

    public SessionsController(
        ApplicationDbContext dbContext,
        ILogger<SessionsController> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    [HttpPost("start")]
    [Authorize(Roles = $"{Roles.Employee},{Roles.Admin}")]
    public async Task<ActionResult<StartSessionResponse>> Start()
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrWhiteSpace(userId))
        {
            return Unauthorized();
        }

        // Refuses a new session, with 409, while any of this user's sessions is still open.
        var hasActiveSession = await _dbContext.WorkSessions.AnyAsync(
            x => x.EmployeeId == userId && x.StoppedAtUtc == null);
        if (hasActiveSession)
        {
            return Conflict("Active session already exists.");
        }

        var now = DateTime.UtcNow;
        var session = new WorkSession
        {
            Id = Guid.NewGuid(),
            EmployeeId = userId,
            StartedAtUtc = now
        };

        _dbContext.WorkSessions.Add(session);
        await _dbContext.SaveChangesAsync();

        return Ok(new StartSessionResponse
        {
            SessionId = session.Id,
            StartedAtUtc = session.StartedAtUtc
        });
    }

    [HttpPost("{sessionId:guid}/stop")]
    [Authorize(Roles = $"{Roles.Employee},{Roles.Admin}")]
    public async Task<IActionResult> Stop(Guid sessionId, [FromBody] StopSessionRequest request)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrWhiteSpace(userId))
        {
            return Unauthorized();
        }

        // Filtering on EmployeeId as well means another user's session id yields 404, even for an
        // Admin.
        var session = await _dbContext.WorkSessions.FirstOrDefaultAsync(
            x => x.Id == sessionId && x.EmployeeId == userId);

        if (session is null)
        {
            return NotFound();
        }

        if (session.StoppedAtUtc is not null)
        {
            return Conflict("Session already stopped.");
        }

        var now = DateTime.UtcNow;
        // A supplied time without an offset is taken as UTC. A future time is clamped to now.
        var stoppedAtUtc = request.StoppedAtUtc is { Kind: DateTimeKind.Local } local
            ? local.ToUniversalTime()
            : request.StoppedAtUtc ?? now;
        // Example: with now at 17:00 UTC, a supplied 17:10 UTC becomes 17:00, and a null supplied
        // time also gives 17:00.
        if (stoppedAtUtc > now)
        {
            stoppedAtUtc = now;
        }

        // This runs after clamping, so only a supplied time earlier than the start fails here with
        // 400.
        if (stoppedAtUtc < session.StartedAtUtc)
        {
            return BadRequest("Stop time cannot be before the session start.");
        }

        session.StoppedAtUtc = stoppedAtUtc;
        await _dbContext.SaveChangesAsync();
        return NoContent();
    }

    [HttpGet("my")]
    public async Task<IActionResult> MySessions()
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrWhiteSpace(userId))
        {
            return Unauthorized();
        }

        // Open sessions are measured up to this single now value, so every row in one response
        // uses the same end time.
        var now = DateTime.UtcNow;
        // Sessions come newest first. ClockedInMinutes floors the span and clamps negatives to 0:
        // a session started at 09:00 and stopped at 09:45:30 gives 45.
        var sessions = await _dbContext.WorkSessions
            .Where(x => x.EmployeeId == userId)
            .OrderByDescending(x => x.StartedAtUtc)
            .Select(x => new
            {
                x.Id,
                x.StartedAtUtc,
                x.StoppedAtUtc,
                ClockedInMinutes = Math.Max(0, (int)Math.Floor(((x.StoppedAtUtc ?? now) - x.StartedAtUtc).TotalMinutes)),
                CaptureCount = x.ActivitySnapshots.Count
            })
            .ToListAsync();

        return Ok(sessions);
    }

    [HttpPost("{sessionId:guid}/force-stop")]
    [Authorize(Roles = $"{Roles.Admin},{Roles.Hr}")]
    public async Task<IActionResult> ForceStop(Guid sessionId, CancellationToken cancellationToken)
    {
        // Unlike Stop, this looks up the session by id alone, so Admin or HR can close any
        // employee's session.
        var session = await _dbContext.WorkSessions
            .FirstOrDefaultAsync(x => x.Id == sessionId, cancellationToken);

        if (session is null)
        {
            return NotFound();
        }

        if (session.StoppedAtUtc.HasValue)
        {
            return Conflict("Session already stopped.");
        }

        session.StoppedAtUtc = DateTime.UtcNow;

        // The actor's email falls back from the Email claim to the Name claim to the id, and the
        // id falls back to "unknown".
        var actorId = User.FindFirstValue(ClaimTypes.NameIdentifier) ?? "unknown";
        var actorEmail = User.FindFirstValue(ClaimTypes.Email) ??
                         User.FindFirstValue(ClaimTypes.Name) ?? actorId;
        _logger.LogInformation("[Audit] session.force_stop by {ActorEmail} on session {SessionId}", actorEmail, sessionId);
        _dbContext.AuditLogs.Add(new AuditLog
        {
            OccurredAtUtc = DateTime.UtcNow,
            ActorId = actorId,
            ActorEmail = actorEmail,
            Action = "session.force_stop",
            TargetId = sessionId.ToString()
        });
        // One save writes both the stop time and the audit row.
        await _dbContext.SaveChangesAsync(cancellationToken);
        return NoContent();
    }
}
