/*
 * Describes a disposable session over one Office application process: it opens or attaches to a
 * document, saves and copies the saved files, closes, quits or restarts, lays out the main window
 * and captures a live snapshot.
 */
using System;
using System.Collections.Generic;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Live;
using Privaria.Office.Windows.Win32;

namespace Privaria.Office.Windows;

public interface IOfficeSession : IDisposable
{
    ExamApp App { get; }
    int ProcessId { get; }
    bool OwnsProcess { get; }
    string OfficeVersion { get; }
    string? DocumentPath { get; }
    bool IsFaulted { get; }

    void Open(string path);
    bool TryAttach(string path);
    bool Save();
    IReadOnlyList<string> GetSavedPaths();
    IReadOnlyList<string> CopySavedFiles(string directory);
    void CloseWithoutSaving();
    void Quit();
    void Restart(string startFile, IReadOnlyList<FileCopy>? resources = null);
    nint GetMainWindowHandle();
    /// <summary>
    /// Because activate defaults to true, a caller that only wants to reposition the window must
    /// pass false explicitly.
    /// </summary>
    LayoutResult ApplyLayout(LayoutOptions options, bool activate = true);

    LiveSnapshot CaptureLiveSnapshot();
}
