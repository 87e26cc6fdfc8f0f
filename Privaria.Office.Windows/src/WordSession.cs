/*
 * Implements OfficeSession's Word-specific steps with late-bound dynamic calls on the Application
 * and document objects, mostly routed through Do and Call.
 */
using System.Runtime.Versioning;
using Privaria.Exam.Package;
using Privaria.Office.Windows.Live;
using Privaria.Office.Windows.Win32;
using Privaria.Grader.Core.Live;

namespace Privaria.Office.Windows;

/// <summary>Обёртка над Word.
/// Не требует interop-сборок: Word.Application — обычный COM, операции выполняются
/// через dynamic-привязку.</summary>
[SupportedOSPlatform("windows")]
public sealed class WordSession : OfficeSession
{
    // Значения COM-перечислений Word (wdAlertsNone = 0, wdDoNotSaveChanges = 0)
    // используются как числа — без обращения к Microsoft.Office.Interop.Word.dll.
    private const int WdAlertsNone = 0;
    private const int WdDoNotSaveChanges = 0;

    public WordSession(OfficeInstallation installation, OfficeSessionOptions options)
        : base(ExamApp.Word, installation, options)
    {
    }

    protected override string ProcessName => "WINWORD";

    protected override object AlertsOff => WdAlertsNone;

    protected override long? StartupWindowHandle() => null;

    /// <summary>
    /// The attach flag is ignored: Word is made visible either way.
    /// </summary>
    protected override void Prepare(bool attachedToRunningInstance) =>
        Do(() => { Application.Visible = true; });

    /// <summary>
    /// The positional arguments are FileName, ConfirmConversions, ReadOnly and AddToRecentFiles, so
    /// the file opens editable, with no conversion prompt and no recent-files entry.
    /// </summary>
    protected override object OpenDocument(string path) =>
        Call<object>(() => Application.Documents.Open(path, false, false, false));

    protected override void SaveDocument(object document) =>
        Do(() => ((dynamic)document).Save());

    /// <summary>
    /// Closing discards unsaved changes, so SaveDocument must run first for edits to persist.
    /// </summary>
    protected override void CloseDocument(object document) =>
        Do(() => ((dynamic)document).Close(WdDoNotSaveChanges));

    /// <summary>
    /// Unlike the other calls, this one is not wrapped in Do or Call.
    /// </summary>
    protected override object OpenDocuments() => Application.Documents;

    protected override void QuitApplication() =>
        Do(() => Application.Quit(WdDoNotSaveChanges));

    protected override LiveSnapshot CollectLive(object document) =>
        new()
        {
            CapturedAt = DateTimeOffset.Now,
            OfficeVersion = OfficeVersion,
            Word = WordLiveCollector.Collect(document),
        };

    /// <summary>
    /// With no document open the application's active window is used; Convert.ToInt64 turns the
    /// dynamic Hwnd result into a long.
    /// </summary>
    protected override long MainWindowHandle() =>
        Convert.ToInt64(Document == null ? Application.ActiveWindow.Hwnd : ((dynamic)Document).ActiveWindow.Hwnd);
}
