using Privaria.Exam.Package;
using Privaria.Grader.Core.Live;
using Privaria.Office.Windows;
using Privaria.Office.Windows.Win32;

namespace Privaria.App.Services;

/// <summary>
/// A session that touches no <c>OLE</c> and opens no process: it edits a file on disk.
/// </summary>
/// <remarks>
/// The point is not to pretend to be Word. It is to run the real exam flow — start,
/// save, restart, finish — on a machine with no Office installed.
/// </remarks>
public sealed class FakeOfficeSession : IOfficeSession
{
    private readonly Func<PixelRect> _workArea;
    /// <summary>
    /// Set by Open and Restart, cleared by CloseWithoutSaving and Quit; Save reports it and
    /// GetSavedPaths lists the document only while it is set.
    /// </summary>
    private bool _open;

    public FakeOfficeSession(ExamApp app, Func<PixelRect> workArea)
    {
        _workArea = workArea;
        App = app;
    }

    public ExamApp App { get; }
    /// <summary>
    /// There is no process, so the id is zero.
    /// </summary>
    public int ProcessId => 0;
    public bool OwnsProcess => true;
    public string OfficeVersion => "fake";
    public string? DocumentPath { get; private set; }
    public bool IsFaulted { get; private set; }
    public bool IsQuit { get; private set; }

    /// <summary>How many times <see cref="Save"/> went through.</summary>
    public int SaveCount { get; private set; }
    public int RestartCount { get; private set; }

    public void Open(string path)
    {
        ThrowIfUnusable();
        if (!File.Exists(path))
        {
            throw new OfficeException($"cannot open {path}: file not found");
        }

        DocumentPath = path;
        _open = true;
    }

    /// <summary>
    /// Attaching never succeeds here, so callers fall back to opening the file.
    /// </summary>
    public bool TryAttach(string path) => false;

    public bool Save()
    {
        ThrowIfUnusable();

        // The failure is one-shot, but it also faults the session, so later calls throw until
        // Restart clears the fault.
        if (FailNextSave is { } failure)
        {
            FailNextSave = null;
            IsFaulted = true;
            throw failure;
        }

        // Saving writes nothing; the count goes up even when no document is open, and the result
        // only says whether one is.
        SaveCount++;
        return _open;
    }

    /// <summary>A failure the next <see cref="Save"/> throws, then clears.</summary>
    public Exception? FailNextSave { get; set; }

    public IReadOnlyList<string> GetSavedPaths() =>
        _open && DocumentPath is { } path ? [path] : [];

    public IReadOnlyList<string> CopySavedFiles(string directory)
    {
        Directory.CreateDirectory(directory);
        return GetSavedPaths().Select(path =>
        {
            // Only the file name is kept, so two saved paths with the same name would land on one
            // destination.
            var destination = Path.Combine(directory, Path.GetFileName(path));
            OpenFileCopy.Copy(path, destination);
            return destination;
        }).ToList();
    }

    public void CloseWithoutSaving() => _open = false;

    public void Quit()
    {
        _open = false;
        IsQuit = true;
    }

    public void Restart(string startFile, IReadOnlyList<FileCopy>? resources = null)
    {
        // Restart needs a document path from an earlier Open; it does not check IsQuit, so it
        // works after Quit and reopens the session (IsQuit is cleared below).
        if (DocumentPath == null)
        {
            throw new InvalidOperationException("no document was opened");
        }

        // What “restore the starting state” amounts to here: the file comes back
        // untouched.
        File.Copy(startFile, DocumentPath, overwrite: true);

        foreach (var file in resources ?? [])
        {
            File.Copy(file.Source, file.Destination, overwrite: true);
        }

        // Restart is the only way out of a fault raised by FailNextSave, and of a Quit.
        IsFaulted = false;
        IsQuit = false;
        _open = true;
        RestartCount++;
    }

    /// <summary>There is no Word window, and the fake must not invent one.</summary>
    public nint GetMainWindowHandle() => 0;

    public LayoutResult ApplyLayout(LayoutOptions options, bool activate = true)
    {
        // The layout is computed as for a real window, against whatever work area the delegate
        // returns at call time.
        var plan = WindowLayout.Compute(_workArea(), options);
        return new LayoutResult(plan, plan.Office, Dpi: 96);
    }

    public LiveSnapshot CaptureLiveSnapshot() => new()
    {
        CapturedAt = DateTimeOffset.UtcNow,
        OfficeVersion = OfficeVersion,
    };

    /// <summary>
    /// Disposing is the same as quitting, so any later Open or Save throws ObjectDisposedException
    /// until a Restart.
    /// </summary>
    public void Dispose() => Quit();

    private void ThrowIfUnusable()
    {
        if (IsQuit)
        {
            throw new ObjectDisposedException(nameof(FakeOfficeSession));
        }

        if (IsFaulted)
        {
            throw new OfficeException("the session is faulted");
        }
    }
}
