using System.Runtime.ExceptionServices;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Engine;

/// <summary>A small read-through cache of open exam files, keyed by path.
/// Several checks in one run typically look at the same document (a text check followed by
/// an artifact check), so each document is opened once. A file that fails to read once keeps
/// failing the same way — the failure is cached too. Disposing the cache closes every
/// document it still holds.</summary>
public sealed class DocumentCache : IDisposable
{
    /// <summary>
    /// Exactly one of Value or Failure is set: Value holds the opened document, Failure the
    /// captured exception of a failed open.
    /// </summary>
    private sealed record Entry(object? Value, ExceptionDispatchInfo? Failure);

    /// <summary>
    /// Keyed by full path and requested type, so the same file read as two kinds gets two entries
    /// and is opened twice.
    /// </summary>
    private readonly Dictionary<(string Path, Type Kind), Entry> entries = [];
    private bool disposed;

    /// <summary>The cached package for a file, opening it on first access.
    /// A package that cannot be read rethrows the original read failure on every access.</summary>
    public OpcPackageReader Package(string path) => GetOrAdd(path, OpcPackageReader.Open);

    /// <summary>Generic form for other check kinds (docx, xlsx) to plug in their readers.
    /// Cached per document kind: the same file can be read as several kinds when one
    /// paper carries an item pair of mixed types, and one document of a kind is enough
    /// however many sub-tasks ask.</summary>
    public T GetOrAdd<T>(string path, Func<string, T> open) where T : class
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        // Normalising to a full path makes a relative and an absolute spelling of one file share
        // an entry; the full path is also what the opener receives.
        string full = Path.GetFullPath(path);
        var key = (full, typeof(T));
        if (!entries.TryGetValue(key, out Entry? entry))
        {
            try
            {
                entry = new Entry(open(full), null);
            }
            catch (Exception failure)
            {
                // Capturing keeps the original stack trace, so each later rethrow looks like the
                // first failure rather than a throw from this line.
                entry = new Entry(null, ExceptionDispatchInfo.Capture(failure));
            }
            entries[key] = entry;
        }
        // Rethrows on every access, including the first, so callers never see a null Value.
        entry.Failure?.Throw();
        return (T)entry.Value!;
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        // Failed entries hold no value and are skipped; values that are not disposable are simply
        // dropped.
        foreach (IDisposable document in entries.Values.Select(e => e.Value).OfType<IDisposable>())
            document.Dispose();
        entries.Clear();
    }
}
