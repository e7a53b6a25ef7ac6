/*
 * Role name constants used by authorization attributes, such as those on the session endpoints.
 */
namespace RemoteWorkerMonitoringSystem.Server.Common;

public static class Roles
{
    public const string Admin = "Admin";
    public const string Hr = "HR";
    public const string Employee = "Employee";
}
