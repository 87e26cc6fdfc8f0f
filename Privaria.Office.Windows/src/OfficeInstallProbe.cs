/*
 * Reports, for each exam app, how its COM class is registered under HKEY_CLASSES_ROOT, along with
 * the version and server binary behind it. Probe follows a chain: ProgID, then the versioned
 * ProgID in CurVer, then CLSID, then the LocalServer32 command line. It parses the executable path
 * from that command line and reads the file's version. ProbeAll runs Probe once per ExamApp value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using Privaria.Exam.Package;
using Microsoft.Win32;

namespace Privaria.Office.Windows;

// Passive COM-registration + binary inspection.
// We only read the wiring, never start an instance.
public static class OfficeInstallProbe
{
    /// <summary>
    /// Any value other than the three mapped apps throws.
    /// </summary>
    public static string ProgIdFor(ExamApp app) => app switch
    {
        ExamApp.Word => "Word.Application",
        ExamApp.Excel => "Excel.Application",
        ExamApp.PowerPoint => "PowerPoint.Application",
        _ => throw new ArgumentOutOfRangeException(nameof(app), app, null),
    };

    [SupportedOSPlatform("windows")]
    public static IReadOnlyList<OfficeInstallation> ProbeAll()
    {
        var results = new List<OfficeInstallation>();
        // Every ExamApp member goes through ProgIdFor, so an unmapped member makes this call
        // throw.
        results.AddRange(Enum.GetValues<ExamApp>().Select(Probe));
        return results.AsReadOnly();
    }

    [SupportedOSPlatform("windows")]
    public static OfficeInstallation Probe(ExamApp app)
    {
        var progId = ProgIdFor(app);
        var curVer = ReadDefault($@"{progId}\CurVer");
        // Without CurVer, installation is judged only by the unversioned CLSID key, and all
        // version and path fields stay null.
        if (curVer is null)
            return new OfficeInstallation(app, progId, Installed: ReadDefault($@"{progId}\CLSID") is not null,
                null, null, null, null);

        // A CurVer with no numeric suffix, such as "Word.Application", parses "Application" and
        // yields null.
        var major = ParseMajorVersion(curVer);
        // The versioned ProgID's CLSID takes precedence, with the plain ProgID's CLSID as
        // fallback.
        var clsid = ReadDefault($@"{curVer}\CLSID") ?? ReadDefault($@"{progId}\CLSID");
        var exe = clsid is null ? null
            : ParseExecutable(ReadDefault($@"CLSID\{clsid}\LocalServer32"));
        string? fileVersion = null;
        // File version is read only for a path that exists on disk; otherwise it stays null.
        if (exe is not null && File.Exists(exe))
            fileVersion = FileVersionInfo.GetVersionInfo(exe).FileVersion;
        return new OfficeInstallation(app, progId, Installed: true, curVer, major, exe, fileVersion);
    }

    // "Excel.Application.16" -> 16
    public static int? ParseMajorVersion(string curVer)
        => int.TryParse(curVer[(curVer.LastIndexOf('.') + 1)..], out var n) ? n : null;

    // LocalServer32 values look like `"C:\...\EXCEL.EXE" /automation` or `C:\...\WINWORD.EXE /embedding`.
    public static string? ParseExecutable(string? commandLine)
    {
        if (string.IsNullOrWhiteSpace(commandLine))
            return null;
        var trimmed = commandLine.Trim();
        if (trimmed.StartsWith('"'))
        {
            var close = trimmed.IndexOf('"', 1); // skip the opening quote itself
            // Requiring close > 1 rejects an empty quoted path and a missing closing quote.
            return close > 1 ? trimmed[1..close] : null;
        }
        // `C:\Office\WINWORD.EXE /embedding` is cut just after ".exe"; without ".exe" the first
        // space-separated token is returned.
        var dot = trimmed.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        return dot > 0 ? trimmed[..(dot + 4)] : trimmed.Split(' ')[0];
    }

    [SupportedOSPlatform("windows")]
    private static string? ReadDefault(string subKey)
    {
        // A missing key or a non-string default value yields null.
        using var key = Registry.ClassesRoot.OpenSubKey(subKey);
        return key?.GetValue(null) as string;
    }
}
