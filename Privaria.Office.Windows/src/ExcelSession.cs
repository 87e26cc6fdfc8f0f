using Privaria.Exam.Package;
using Privaria.Grader.Core.Live;

namespace Privaria.Office.Windows;

/// <summary>
/// An Excel instance the harness drives. Excel checks are read from the saved
/// .xlsx, so this opens, saves and quits.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class ExcelSession : OfficeSession
{
    // UpdateLinks argument of Workbooks.Open: a "This file contains links"
    // prompt would block automation.
    private const int UpdateLinksNever = 0;

    public ExcelSession(
        OfficeInstallation installation,
        OfficeSessionOptions options)
        : base(ExamApp.Excel, installation, options)
    {
    }

    protected override string ProcessName => "EXCEL";

    /// <summary>
    /// Excel's DisplayAlerts is a boolean, so alerts are turned off by passing false.
    /// </summary>
    protected override object AlertsOff => false;

    // The handle of Excel's main window.
    protected override long? StartupWindowHandle() =>
        Convert.ToInt64(Application.Hwnd);

    /// <summary>
    /// Runs for both attached and newly started instances; a started instance may be hidden until
    /// made visible.
    /// </summary>
    protected override void Prepare(bool attachedToRunningInstance) =>

        // Show the Excel window.
        Do(() => Application.Visible = true);

    /// <summary>
    /// The false third argument opens the workbook writable, so SaveDocument can write over it.
    /// </summary>
    protected override object OpenDocument(string path) =>

        Call(() => Application.Workbooks.Open(path, UpdateLinksNever, false));

    protected override void SaveDocument(object document) =>

        Do(() => ((dynamic)document).Save());

    /// <summary>
    /// Close(false) discards unsaved changes without a save prompt; the grader saves first through
    /// SaveDocument.
    /// </summary>
    protected override void CloseDocument(object document) =>

        Do(() => ((dynamic)document).Close(false));

    protected override object OpenDocuments() =>
        Application.Workbooks;

    protected override void QuitApplication() => Do(() => Application.Quit());

    protected override long MainWindowHandle() =>
        Convert.ToInt64(Application.Hwnd);

    /// <summary>
    /// Grading reads the saved .xlsx, so asking for live state is an error rather than an empty
    /// snapshot; an OfficeException, so callers that capture live state log it and grade without.
    /// </summary>
    protected override LiveSnapshot CollectLive(object document) =>

        throw new OfficeException(
            "Excel checks read the saved workbook; there is no live state to capture");
}
