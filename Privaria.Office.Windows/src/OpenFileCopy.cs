namespace Privaria.Office.Windows;

/// <summary>
/// Copying a file that another process may have open: the source is opened
/// read-only and shared for reading, writing and deletion.
/// </summary>
public static class OpenFileCopy
{
    public static void Copy(string source, string destination)
    {
        // FileShare.Write and Delete are needed because the holder already has the file open for
        // writing; a narrower share mode would fail with a sharing violation.
        using var read = new FileStream(
            source,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read | FileShare.Write | FileShare.Delete);
        // FileMode.Create truncates an existing destination.
        using var write = new FileStream(
            destination,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None);
        read.CopyTo(write);
    }

    /// <summary>
    /// A path for the file name in the directory that isn't already taken;
    /// a taken name gets a "-2", "-3", ... suffix before its extension.
    /// </summary>
    public static string UniqueDestination(
        string directory,
        string fileName,
        IReadOnlyCollection<string> taken)
    {
        var destination = Path.Combine(directory, fileName);

        // The check is against the full combined path, ignoring case, so names in taken must
        // include the directory. The original name is tried first, then "-2" upward.
        for (var n = 2; taken.Contains(destination, StringComparer.OrdinalIgnoreCase); n++)
        {
            // Example: "report.xlsx" taken twice gives "report-3.xlsx"; the suffix always goes
            // before the last extension only.
            destination = Path.Combine(directory,
                $"{Path.GetFileNameWithoutExtension(fileName)}-{n}{Path.GetExtension(fileName)}");
        }

        return destination;
    }
}
