using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Privaria.Office.Windows;

/// <summary>
/// Records the Office processes the host started, together with the host that owns them.
///
/// Stopping is deliberately narrow and is reserved for orphan recovery at a new host
/// startup: a previous host that died without disposing its drivers leaves its Excel or
/// Word running bare, because the COM object that controlled it is gone.
///
/// Only an exact PID, name, and process start time are accepted.
/// </summary>
public sealed class ProcessTracker
{
    /// <summary>Process-local lock around the inter-process lock file.</summary>
    private static readonly Lock FileLock = new();

    private readonly string _file;

    /// <summary>The tracker shared by a process that does not construct its own.</summary>
    public static ProcessTracker Default { get; } = new(DefaultFile);

    /// <summary>Where a tracker keeps its list when it is handed none.</summary>
    public static string DefaultFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PrivariaPractice", "office-processes.txt");

    public ProcessTracker(string file)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(file);
        _file = file;
    }

    /// <summary>Records a process with its start time and the current host as its owner, replacing any earlier claim to the same PID.</summary>
    public void Track(Process process)
    {
        ArgumentNullException.ThrowIfNull(process);
        // Recording the host's own start time lets a later StopOrphans tell this host apart from a
        // new process that reuses its PID.
        using var current = Process.GetCurrentProcess();
        var entry = new TrackedProcess(
            process.Id, process.ProcessName, process.StartTime.Ticks,
            current.Id, current.StartTime.Ticks);
        Update(entries => [..entries.Where(e => e.ProcessId != entry.ProcessId), entry]);
    }

    /// <summary>Forgets a process, without touching whatever is running.</summary>
    public void Untrack(int processId) => Update(entries => [..entries.Where(e => e.ProcessId != processId)]);

    /// <summary>Every claim, including a process that has since exited, under the cross-process lock.</summary>
    public IReadOnlyList<TrackedProcess> Entries()
    {
        using var _ = FileLock.EnterScope();
        return Read();
    }

    /// <summary>Whether the recorded process is still the very process that was recorded.</summary>
    public static bool IsAlive(TrackedProcess entry) => Matches(entry.ProcessId, entry.ProcessName, entry.StartTicks);

    /// <summary>Stops the named process when it is still the very process that was recorded, and forgets it either way.</summary>
    public bool Stop(int processId)
    {
        var entry = Entries().FirstOrDefault(e => e.ProcessId == processId);
        var stopped = entry is not null && Kill(entry);
        // Untrack runs even when the kill fails, so the entry is never left to be retried.
        Untrack(processId);
        return stopped;
    }

    /// <summary>
    /// Stops the processes no living host still owns and forgets the ones that turn out to
    /// have exited anyway. Returns what was stopped. Called once at host startup, before the
    /// new instance starts anything of its own to own.
    /// </summary>
    public IReadOnlyList<TrackedProcess> StopOrphans()
    {
        var stopped = new List<TrackedProcess>();
        Update(entries =>
        {
            var remaining = new List<TrackedProcess>();
            // Entries whose process has exited are not added to remaining, so they are dropped
            // from the file.
            foreach (var entry in entries.Where(IsAlive))
            {
                // A recycled PID must not inherit ownership or kill authority. Require the
                // exact owner to remain alive with the exact start time captured by its claim.
                if (Matches(entry.OwnerId, null, entry.OwnerStartTicks))
                {
                    remaining.Add(entry);
                    continue;
                }

                // Kill this entry only if Kill's own lookup finds the very process
                // IsAlive just vouched for. Between the two lookups the process can
                // have exited, and the PID then belongs to something else.
                if (Kill(entry))
                {
                    // An orphan that could not be killed is still left out of remaining, so it is
                    // forgotten either way.
                    stopped.Add(entry);
                }
            }

            return remaining;
        });
        return stopped;
    }

    private static bool Matches(int processId, string? name, long startTicks)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            // A null name means the caller only checks PID and start time. The owner check passes
            // null because the owner's name was never recorded.
            return (name is null || string.Equals(process.ProcessName, name, StringComparison.OrdinalIgnoreCase))
                && process.StartTime.Ticks == startTicks;
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    /// <summary>Kills the process the entry names, unless a different one has reused the PID. False when there was nothing to kill.</summary>
    private static bool Kill(TrackedProcess entry)
    {
        try
        {
            using var process = Process.GetProcessById(entry.ProcessId);

            // A PID the operating system has since reused is a different application's, and
            // killing it is never what the host meant to do.
            if (process.StartTime.Ticks != entry.StartTicks)
            {
                return false;
            }

            process.Kill();
            // The wait is bounded at five seconds so a process that is slow to die cannot stall
            // startup. True is returned whether or not it has exited by then.
            process.WaitForExit(5000);
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Every change runs as one read, rewrite and truncate under both the process-local lock and
    /// the exclusive file handle, so two hosts can never interleave a read of one with the write of
    /// another.
    /// </summary>
    private void Update(Func<IReadOnlyList<TrackedProcess>, IReadOnlyList<TrackedProcess>> change)
    {
        using var _ = FileLock.EnterScope();
        using var stream = OpenExclusive();
        var remaining = change(Read(stream));
        // The change may drop entries, so the old tail is cut off before writing. Otherwise a
        // shorter list would leave stale lines behind it.
        stream.SetLength(0);
        using var writer = new StreamWriter(stream);
        foreach (var entry in remaining)
        {
            writer.WriteLine(entry.ToLine());
        }
    }

    private List<TrackedProcess> Read()
    {
        // A missing file means an empty list. Checking first avoids creating the file just to read
        // it.
        if (!File.Exists(_file))
        {
            return [];
        }

        using var stream = OpenExclusive();
        return Read(stream);
    }

    private static List<TrackedProcess> Read(FileStream stream)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        var lines = reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Rewinds so the caller can write from the start. The reader is left open because it does
        // not own the stream.
        stream.Position = 0;
        return [.. lines.Select(TrackedProcess.TryParse).OfType<TrackedProcess>()];
    }

    /// <summary>Cross-process readers and writers use the same OS-enforced read/write lock.</summary>
    private FileStream OpenExclusive()
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(_file))!;
        Directory.CreateDirectory(directory);
        // With 40 attempts and 50 ms between them, a contended file is retried for about two
        // seconds. The fortieth IOException is not caught and reaches the caller.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                // FileShare.None makes the open itself the inter-process lock. Any other host
                // holding the file gets an IOException until it closes its handle.
                return new FileStream(_file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (attempt < 40)
            {
                Thread.Sleep(50);
            }
        }
    }
}
