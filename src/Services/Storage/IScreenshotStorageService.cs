/*
 * Contract for storing base64 image content, returning the stored file's relative path and its
 * size in bytes.
 */
namespace RemoteWorkerMonitoringSystem.Server.Services.Storage;

public interface IScreenshotStorageService
{
    Task<(string relativePath, long fileSizeBytes)> SaveBase64ImageAsync(
        string base64Content,
        string contentType,
        CancellationToken cancellationToken = default);
}
