/*
 * Tests ProcessTracker, which records TrackedProcess entries in a text file, one tab-separated
 * line each, so that a new tracker on the same file sees them. An entry names a process by pid,
 * name and start ticks, and its owner by host pid and host start ticks. Children started here are
 * kept in _children, and Dispose kills any that are still running and deletes the temporary
 * directory.
 */
using System.Diagnostics;

namespace Privaria.Office.Windows.Tests;

// Stand-in "office" processes are `sleep` children of the test host, which plays the host app.
public sealed class ProcessTrackerTests : IDisposable
{
    private readonly string _file = Path.Combine(Directory.CreateTempSubdirectory("tracker-").FullName, "office-processes.txt");
    private readonly List<Process> _children = [];

    public void Dispose()
    {
        foreach (var child in _children)
        {
            if (!child.HasExited)
                child.Kill();
            child.Dispose();
        }
        Directory.Delete(Path.GetDirectoryName(_file)!, recursive: true);
    }

    [Fact]
    public void A_tracked_process_is_reloaded_by_a_new_tracker_and_stopped_by_it()
    {
        var child = StartChild();
        new ProcessTracker(_file).Track(child);

        var reloaded = new ProcessTracker(_file);
        var entry = Assert.Single(reloaded.Entries());
        using var host = Process.GetCurrentProcess();
        // The owner recorded is the test process itself with its own start ticks, so the entry's
        // host is alive.
        Assert.Equal(new TrackedProcess(child.Id, child.ProcessName, child.StartTime.Ticks, host.Id, host.StartTime.Ticks), entry);
        Assert.True(ProcessTracker.IsAlive(entry));

        // Stop returns true for a tracked pid, ends that process and removes its entry from the
        // file.
        Assert.True(reloaded.Stop(child.Id));
        Assert.True(child.HasExited);
        Assert.Empty(reloaded.Entries());
    }

    [Fact]
    public void Stop_leaves_an_untracked_process_running()
    {
        var child = StartChild();
        var tracker = new ProcessTracker(_file);

        Assert.False(tracker.Stop(child.Id));
        Assert.False(child.HasExited);
    }

    [Fact]
    public void StopOrphans_stops_only_processes_whose_host_is_gone()
    {
        using var host = Process.GetCurrentProcess();
        var owned = StartChild();
        var orphan = StartChild();
        var reused = StartChild();
        var exited = StartChild();
        // Killed and awaited before the file is written, so its entry names a process that no
        // longer runs.
        exited.Kill();
        exited.WaitForExit();

        TrackedProcess Entry(Process p, long startTicks, long ownerStartTicks) =>
            new(p.Id, "sleep", startTicks, host.Id, ownerStartTicks);
        TrackedProcess kept = Entry(owned, owned.StartTime.Ticks, host.StartTime.Ticks);
        // Expected outcome for each line: kept has the live host's pid and start ticks, so it
        // stays; orphan is alive but its owner's start ticks do not match, so it is stopped;
        // reused is not stopped because its recorded start ticks differ by one; exited is gone.
        // The final Entries check shows that only kept remains, and the unparsable line is not
        // kept either.
        File.WriteAllLines(_file,
        [
            kept.ToLine(),
            // The host pid was recycled: same pid, another start time, so no living owner.
            Entry(orphan, orphan.StartTime.Ticks, 1).ToLine(),
            // The recorded process is gone and its pid now names a different process.
            Entry(reused, reused.StartTime.Ticks - 1, 1).ToLine(),
            Entry(exited, 1, 1).ToLine(),
            "not a tracked process",
        ]);

        var stopped = new ProcessTracker(_file).StopOrphans();

        Assert.Equal(orphan.Id, Assert.Single(stopped).ProcessId);
        Assert.True(orphan.HasExited);
        Assert.False(owned.HasExited);
        Assert.False(reused.HasExited);
        Assert.Equal([kept], new ProcessTracker(_file).Entries());
    }

    /// <summary>
    /// A valid line has exactly five tab-separated fields, with numeric ids and a non-empty name,
    /// and a parsed entry writes back the identical line.
    /// </summary>
    [Theory]
    [InlineData("12\tEXCEL\t638000000000000000\t34\t637000000000000000", true)]
    [InlineData("12\tEXCEL\t638000000000000000\t34", false)]
    [InlineData("12\t\t638000000000000000\t34\t637000000000000000", false)]
    [InlineData("x\tEXCEL\t638000000000000000\t34\t637000000000000000", false)]
    [InlineData("12\tEXCEL\t638000000000000000\t34\t637000000000000000\textra", false)]
    public void Only_complete_lines_parse(string line, bool parses)
    {
        var entry = TrackedProcess.TryParse(line);

        Assert.Equal(parses, entry is not null);
        if (entry is not null)
            Assert.Equal(line, entry.ToLine());
    }

    private Process StartChild()
    {
        // UseShellExecute false starts sleep directly, so Id and StartTime belong to the child
        // itself. Adding it to _children lets Dispose kill it even when an assertion fails.
        var child = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false })!;
        _children.Add(child);
        return child;
    }
}
