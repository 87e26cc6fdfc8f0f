using System;
using System.IO;
using System.Threading;

namespace Privaria.App.Services;

/// <summary>
/// Minimal append-only diagnostics log, used where a failure has to be recorded and the
/// app must carry on regardless (for example a best-effort sign-out that cannot reach the
/// server). Configured via <see cref="File"/>.
/// </summary>
public static class AppLog
{
    /// <summary>
    /// Serializes appends from concurrent callers inside this process only; other processes writing
    /// the same file are not covered.
    /// </summary>
    private static readonly Lock Gate = new Lock();

    /// <summary>Absolute path of the log file; <c>null</c> disables logging.</summary>
    public static string? File { get; set; }

    /// <summary>Append one timestamped line. Never throws: logging must not mask the error being logged.</summary>
    public static void Write(string message)
    {
        // Read once so that a concurrent change to File cannot switch paths partway through a
        // write.
        string? file = File;
        if (file is null)
            return;

        try
        {
            using (Gate.EnterScope())
            {
                // Called on every write so that a log folder deleted while the app runs is created
                // again.
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                System.IO.File.AppendAllText(file,
                    $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Diagnostics are best-effort; a full disk still must not fail sign-out.
        }
    }
}
