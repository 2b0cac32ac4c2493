/*
 * Appends timestamped lines to log.txt in the data directory, serialising writers with a lock. The
 * file is cleared at startup once it exceeds 512 KB, and IO or access failures disable or skip
 * logging instead of throwing.
 */
namespace DesktopLinks;

/// <summary>Tiny best-effort log.</summary>
internal static class Log
{
    /// <summary>
    /// This is 524,288 bytes. The size is checked only in Init, so the file can grow past it during
    /// a run.
    /// </summary>
    private const long MaxBytes = 512 * 1024;
    private static readonly object Gate = new();
    private static string? _path;

    public static void Init(string dataDirectory)
    {
        _path = Path.Combine(dataDirectory, "log.txt");
        try
        {
            Directory.CreateDirectory(dataDirectory);
            if (File.Exists(_path) && new FileInfo(_path).Length > MaxBytes)
            {
                File.Delete(_path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _path = null;   // No logging possible; the app keeps running without it.
        }
    }

    public static void Write(string message)
    {
        lock (Gate)
        {
            // Calls made before Init, or after a failed Init, are silently dropped.
            if (_path is null) return;
            try
            {
                // The timestamp uses local time.
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Best effort: a log that cannot be written is skipped.
            }
        }
    }
}
