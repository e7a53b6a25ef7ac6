/*
 * Integration tests that host the whole app in memory, sign in as seeded users, and check status
 * codes and bodies from the auth and session endpoints, plus the screenshot storage service.
 * Session tests obtain tokens through the real login endpoint, so token issuing and bearer
 * validation run together.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace RemoteWorkerMonitoringSystem.Server.Tests;

public class ApiTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty temp SQLite file,
    /// on which startup creates the schema and seeds roles and users again.
    /// </summary>
    private readonly WebApplicationFactory<Program> _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(
        builder => builder.UseSetting("ConnectionStrings:Default", $"Data Source={Path.GetTempFileName()}"));

    public void Dispose() => _factory.Dispose();

    /// <summary>
    /// Logs in as the seeded account whose email begins with the given name, using the shared test
    /// password, and returns a new client carrying the token as a Bearer header.
    /// </summary>
    private async Task<HttpClient> SignInAsync(string name)
    {
        var client = _factory.CreateClient();
        var response = await client.PostAsJsonAsync("api/auth/login", new { email = $"{name}@example.com", password = "Passw0rd!" });
        client.DefaultRequestHeaders.Authorization = new("Bearer", (await response.Content.ReadFromJsonAsync<DTOs.Auth.LoginResponse>())!.AccessToken);
        return client;
    }

    /// <summary>
    /// Signs in again on every call and posts the body, or an empty JSON object when none is given,
    /// then returns just the status code.
    /// </summary>
    private async Task<int> PostAsync(string name, string url, object? body = null) =>
        (int)(await (await SignInAsync(name)).PostAsJsonAsync(url, body ?? new { })).StatusCode;

    private async Task<DTOs.Sessions.StartSessionResponse> StartAsync(string name) =>
        (await (await (await SignInAsync(name)).PostAsync("api/sessions/start", null)).Content.ReadFromJsonAsync<DTOs.Sessions.StartSessionResponse>())!;

    [Fact]
    public async Task Login_GivesAcceptedToken_AndRefusesWrongPassword()
    {
        var login = await _factory.CreateClient().PostAsJsonAsync("api/auth/login", new { email = "hr@example.com", password = "x" });
        Assert.Equal(401, (int)login.StatusCode);
        Assert.Equal(200, await PostAsync("employee", "api/sessions/start"));
    }

    [Fact]
    public async Task Start_OpensOneSessionAtATime_NotForHr()
    {
        Assert.NotEqual(Guid.Empty, (await StartAsync("employee")).SessionId);
        // A second start while the first session is open gets 409, and HR may not start sessions
        // at all.
        Assert.Equal(409, await PostAsync("employee", "api/sessions/start"));
        Assert.Equal(403, await PostAsync("hr", "api/sessions/start"));
    }

    [Fact]
    public async Task Stop_StopsOwnOpenSession_NotBeforeItsStart()
    {
        var started = await StartAsync("employee");
        var url = $"api/sessions/{started.SessionId}/stop";
        // The session belongs to the employee, so the admin's stop finds nothing.
        Assert.Equal(404, await PostAsync("admin", url));
        // A stop time one second before the start is rejected, a stop with no time succeeds, and
        // stopping again conflicts.
        Assert.Equal(400, await PostAsync("employee", url, new { stoppedAtUtc = started.StartedAtUtc.AddSeconds(-1) }));
        Assert.Equal(204, await PostAsync("employee", url));
        Assert.Equal(409, await PostAsync("employee", url));
    }

    [Fact]
    public async Task My_ListsOwnSessionsNewestFirst()
    {
        var first = (await StartAsync("employee")).SessionId;
        await PostAsync("employee", $"api/sessions/{first}/stop");
        var second = (await StartAsync("employee")).SessionId;
        var other = (await StartAsync("admin")).SessionId;

        var sessions = await (await SignInAsync("employee")).GetStringAsync("api/sessions/my");
        // Newest comes first, and the list must end with the stopped first session showing zero
        // minutes and zero captures; the doubled brace is a literal closing brace.
        Assert.Matches($"{second}.*{first}.*\"clockedInMinutes\":0,\"captureCount\":0}}]$", sessions);
        Assert.DoesNotContain($"{other}", sessions);
    }

    [Fact]
    public async Task ForceStop_StopsAnySessionWithAuditRow_NotForEmployees()
    {
        var sessionId = (await StartAsync("employee")).SessionId;
        var url = $"api/sessions/{sessionId}/force-stop";
        Assert.Equal(403, await PostAsync("employee", url));
        Assert.Equal(204, await PostAsync("hr", url));
        Assert.Equal(409, await PostAsync("hr", url));
        // Single() also shows that the refused second force-stop added no audit row.
        var audit = _factory.Services.CreateScope().ServiceProvider.GetRequiredService<Data.ApplicationDbContext>().AuditLogs.Single();
        Assert.Equal(("hr@example.com", "session.force_stop", $"{sessionId}"), (audit.ActorEmail, audit.Action, audit.TargetId));
    }

    [Fact]
    public async Task ScreenshotStorage_WritesDecodedBytesUnderScreenshots()
    {
        var storage = _factory.Services.GetRequiredService<Services.Storage.IScreenshotStorageService>();
        var (relativePath, fileSizeBytes) = await storage.SaveBase64ImageAsync("iVBORw==", "image/png");
        var root = _factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath;
        Assert.Equal(Convert.FromBase64String("iVBORw=="), File.ReadAllBytes(Path.Combine(root, "screenshots", relativePath)));
        // The size is the decoded byte count, not the length of the Base64 text.
        Assert.Equal(4, fileSizeBytes);
    }
}
