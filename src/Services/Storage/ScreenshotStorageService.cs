/*
 * Decodes Base64 image data and writes it as a new file in a screenshots folder under the content
 * root, returning the file name and byte count.
 */
namespace RemoteWorkerMonitoringSystem.Server.Services.Storage;

public class ScreenshotStorageService : IScreenshotStorageService
{
    private readonly string _rootPath;

    public ScreenshotStorageService(IWebHostEnvironment environment)
    {
        _rootPath = Path.Combine(environment.ContentRootPath, "screenshots");
    }

    public async Task<(string relativePath, long fileSizeBytes)> SaveBase64ImageAsync(
        string base64Content,
        string contentType,
        CancellationToken cancellationToken = default)
    {
        var bytes = Convert.FromBase64String(base64Content);
        // The name is a new GUID plus the text after the content type's last slash, so image/png
        // gives <guid>.png.
        var relativePath = $"{Guid.NewGuid()}.{contentType.Split('/').Last()}";
        Directory.CreateDirectory(_rootPath);
        await File.WriteAllBytesAsync(Path.Combine(_rootPath, relativePath), bytes, cancellationToken);
        return (relativePath, bytes.Length);
    }
}
