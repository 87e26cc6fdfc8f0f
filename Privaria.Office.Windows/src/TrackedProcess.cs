using System.Globalization;

namespace Privaria.Office.Windows;

/// <summary>
/// A Privaria-attributable Windows process: an identity tuple plus the process that
/// owns it.
///
/// Wire format: five tab-separated fields —
///   <c>pid \t name \t startTicks \t ownerPid \t ownerStartTicks</c>
/// </summary>
public sealed record TrackedProcess(
    int ProcessId,
    string ProcessName,
    long StartTicks,
    int OwnerId,                // ProcessId of the Privaria process that launched it
    long OwnerStartTicks)       // StartTicks of that owner
{
    public string ToLine() =>
        string.Join('\t', ProcessId, ProcessName, StartTicks, OwnerId, OwnerStartTicks);

    public static TrackedProcess? TryParse(string line)
    {
        string[] parts = line.Split('\t');
        if (parts.Length != 5
            || !int.TryParse(parts[0], CultureInfo.InvariantCulture, out int pid)
            || parts[1].Length == 0
            || !long.TryParse(parts[2], CultureInfo.InvariantCulture, out long start)
            || !int.TryParse(parts[3], CultureInfo.InvariantCulture, out int owner)
            || !long.TryParse(parts[4], CultureInfo.InvariantCulture, out long ownerStart))
        {
            return null;
        }
        return new TrackedProcess(pid, parts[1], start, owner, ownerStart);
    }
}
