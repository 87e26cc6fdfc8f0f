/*
 * Three OfficeException subtypes that give callers detail: which app is not installed, which app
 * is busy and how many documents it has open, or which operation ran past its timeout.
 */
using Privaria.Exam.Package;

namespace Privaria.Office.Windows;

public sealed class OfficeNotInstalledException : OfficeException
{
    public OfficeNotInstalledException(ExamApp app, string message)
        : base(message) =>
        App = app;

    public ExamApp App { get; }
}

public sealed class OfficeBusyException : OfficeException
{
    /// <summary>
    /// Without a message, the text is built from the count: with 2 documents it ends "running with
    /// 2 open document(s)".
    /// </summary>
    public OfficeBusyException(ExamApp app, int openDocuments, string? message = null)
        : base(message ?? $"{app} is already running with {openDocuments} open document(s)")
    {
        App = app;
        OpenDocuments = openDocuments;
    }

    public ExamApp App { get; }

    /// <summary>
    /// Open documents in the running instance.
    /// </summary>
    public int OpenDocuments { get; }
}

public sealed class OfficeTimeoutException : OfficeException
{
    /// <summary>
    /// Seconds are rounded to whole numbers, so a 90.6 s timeout reads "91 s".
    /// </summary>
    public OfficeTimeoutException(string operation, TimeSpan timeout)
        : base($"'{operation}' did not finish within {timeout.TotalSeconds:0} s") =>
        Operation = operation;

    public string Operation { get; } = "";
}
