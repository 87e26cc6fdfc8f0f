using System.Runtime.Versioning;
using Privaria.Exam.Package;

namespace Privaria.Office.Windows;

/// <summary>
/// Starts the session for an exam app on the Office installed here.
/// </summary>
[SupportedOSPlatform("windows")]
public static class OfficeSessions
{
    /// <summary>
    /// Probes the installation, then starts the app's session: Word, Excel or PowerPoint, running
    /// and ready to open a document.
    /// </summary>
    /// <exception cref="OfficeNotInstalledException">The app is missing or not Office 16.</exception>
    /// <exception cref="OfficeBusyException">PowerPoint is already running with presentations open.</exception>
    /// <exception cref="OfficeException">The application could not be started.</exception>
    public static IOfficeSession Start(ExamApp app, OfficeSessionOptions options)
    {
        OfficeInstallation installation = OfficeInstallProbe.Probe(app);
        if (!installation.Installed)
            throw new OfficeNotInstalledException(app, $"{app} is not installed");
        if (!installation.Supported)
            throw new OfficeNotInstalledException(app,
                $"{app} {installation.CurVer ?? "(unknown version)"} is installed; version {OfficeInstallation.SupportedMajorVersion} is required");

        OfficeSession session = app switch
        {
            ExamApp.Word => new WordSession(installation, options),
            ExamApp.Excel => new ExcelSession(installation, options),
            ExamApp.PowerPoint => new PowerPointSession(installation, options),
            _ => throw new ArgumentOutOfRangeException(nameof(app), app, null),
        };

        // Start cleans up after itself when it fails, so a failed session needs no disposing.
        session.Start();
        return session;
    }
}
