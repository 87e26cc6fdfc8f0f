using System.Runtime.Versioning;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Live;
using Privaria.Office.Windows.Live;

namespace Privaria.Office.Windows;

/// <summary>
/// A PowerPoint instance the harness drives. PowerPoint runs a single instance per user, so
/// starting it may reach one the candidate already has open; that instance is used only while it
/// holds no presentation, unless <see cref="OfficeSessionOptions.AttachToBusyPowerPoint"/> allows it.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class PowerPointSession : OfficeSession
{
    // ppAlertsNone; the MsoTriState values msoTrue and msoFalse.
    private const int PpAlertsNone = 1;
    private const int MsoTrue = -1;
    private const int MsoFalse = 0;

    private readonly bool _attachToBusy;

    public PowerPointSession(OfficeInstallation installation, OfficeSessionOptions options)
        : base(ExamApp.PowerPoint, installation, options)
    {
        _attachToBusy = options.AttachToBusyPowerPoint;
    }

    protected override string ProcessName => "POWERPNT";

    protected override object AlertsOff => PpAlertsNone;

    // The handle of PowerPoint's main window, which names the instance actually reached.
    protected override long? StartupWindowHandle() =>
        Convert.ToInt64(Application.HWND);

    /// <summary>
    /// Refuses a running instance that already holds presentations, since the candidate's own work
    /// would share the instance with the exam; then shows the window.
    /// </summary>
    protected override void Prepare(bool attachedToRunningInstance)
    {
        if (attachedToRunningInstance && !_attachToBusy)
        {
            int open = Call<int>(() => (int)Application.Presentations.Count);
            if (open > 0)
                throw new OfficeBusyException(ExamApp.PowerPoint, open);
        }

        Do(() => Application.Visible = MsoTrue);
    }

    /// <summary>
    /// ReadOnly and Untitled off, WithWindow on: the file opens editable, under its own name, in a
    /// window the candidate sees.
    /// </summary>
    protected override object OpenDocument(string path) =>
        Call<object>(() => Application.Presentations.Open(path, MsoFalse, MsoFalse, MsoTrue));

    protected override void SaveDocument(object document) =>
        Do(() => ((dynamic)document).Save());

    /// <summary>
    /// Close has no save argument; marking the presentation saved first discards unsaved edits
    /// without a prompt.
    /// </summary>
    protected override void CloseDocument(object document) =>
        Do(() =>
        {
            ((dynamic)document).Saved = MsoTrue;
            ((dynamic)document).Close();
        });

    protected override object OpenDocuments() => Application.Presentations;

    protected override void QuitApplication() => Do(() => Application.Quit());

    protected override long MainWindowHandle() =>
        Convert.ToInt64(Application.HWND);

    protected override LiveSnapshot CollectLive(object document) =>
        new()
        {
            CapturedAt = DateTimeOffset.Now,
            OfficeVersion = OfficeVersion,
            PowerPoint = PowerPointLiveCollector.Collect(document),
        };
}
