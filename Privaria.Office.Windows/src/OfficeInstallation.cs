/*
 * Immutable record describing one installation for an ExamApp, with optional details.
 */
using Privaria.Exam.Package;

namespace Privaria.Office.Windows;

public sealed record OfficeInstallation(
    ExamApp App,
    string? ProgId,
    bool Installed,
    string? CurVer,
    int? MajorVersion,
    string? ExecutablePath,
    string? FileVersion)
{
    public const int SupportedMajorVersion = 16;

    /// <summary>
    /// A null MajorVersion never equals 16, so it reads as unsupported.
    /// </summary>
    public bool Supported => Installed && MajorVersion == SupportedMajorVersion;
}
