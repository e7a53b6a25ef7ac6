/*
 * Identity user type used across the app, with no added fields.
 */
using Microsoft.AspNetCore.Identity;

namespace RemoteWorkerMonitoringSystem.Server.Models;

public class ApplicationUser : IdentityUser;
