/*
 * Configures and starts the web host with SQLite-backed EF Core, Identity with roles, JWT bearer
 * authentication, controllers, and the token and screenshot storage services. Before serving, it
 * creates the database schema if it is absent. Only when that creation happens does it seed the
 * three roles and the users listed under the SeedUsers configuration section.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RemoteWorkerMonitoringSystem.Server.Common;
using RemoteWorkerMonitoringSystem.Server.Data;
using RemoteWorkerMonitoringSystem.Server.Models;
using RemoteWorkerMonitoringSystem.Server.Services.Auth;
using RemoteWorkerMonitoringSystem.Server.Services.Storage;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<ApplicationDbContext>(
    options => options.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddIdentityCore<ApplicationUser>()
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>();
builder.Services.AddAuthentication().AddJwtBearer();
builder.Services.AddControllers();
builder.Services.AddScoped<ITokenService, TokenService>();
builder.Services.AddSingleton<IScreenshotStorageService, ScreenshotStorageService>();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var services = scope.ServiceProvider;
    // EnsureCreatedAsync returns true only when it has just created the database, so seeding runs
    // once per fresh database and an existing one is left untouched.
    if (await services.GetRequiredService<ApplicationDbContext>().Database.EnsureCreatedAsync())
    {
        var roleManager = services.GetRequiredService<RoleManager<IdentityRole>>();
        foreach (var role in new[] { Roles.Admin, Roles.Hr, Roles.Employee })
        {
            await roleManager.CreateAsync(new IdentityRole(role));
        }

        // Roles already exist at this point, so AddToRoleAsync can resolve the Role named by each
        // seed entry.
        var userManager = services.GetRequiredService<UserManager<ApplicationUser>>();
        foreach (var seed in app.Configuration.GetSection("SeedUsers").GetChildren())
        {
            var user = new ApplicationUser { UserName = seed["Email"], Email = seed["Email"] };
            await userManager.CreateAsync(user, seed["Password"]!);
            await userManager.AddToRoleAsync(user, seed["Role"]!);
        }
    }
}

app.MapControllers();
app.Run();
