using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.Office.Windows;

namespace Privaria.App.ViewModels;

/// <summary>
/// The way from a chosen exam to the open task panel: download (resuming a partial file), verify,
/// decrypt and load the package, prepare the attempt, then prepare the work folder and open the
/// document. Each step is shown; a failed step says why and the whole way can be tried again.
/// </summary>
public sealed partial class LoadingViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _shell;
    private readonly IShellWindows _windows;
    private readonly AttemptMode _mode;
    private readonly string _language;
    private readonly CancellationToken _cancel;

    /// <summary>
    /// One attempt id for every try of this page, so the session folder, and with it a partial
    /// download, is the same on a retry.
    /// </summary>
    private readonly Guid _attemptId = Guid.NewGuid();

    private readonly LoadingStepViewModel _download = new("LoadingStepDownload");
    private readonly LoadingStepViewModel _verify = new("LoadingStepVerify");
    private readonly LoadingStepViewModel _decrypt = new("LoadingStepDecrypt");
    private readonly LoadingStepViewModel _prepare = new("LoadingStepPrepare");
    private readonly LoadingStepViewModel _open = new("LoadingStepOpen");

    public LoadingViewModel(
        MainWindowViewModel shell, IShellWindows windows, ExamSummary exam, AttemptMode mode,
        string language, CancellationToken cancel)
    {
        _shell = shell;
        _windows = windows;
        Exam = exam;
        _mode = mode;
        _language = language;
        _cancel = cancel;
        Steps = [_download, _verify, _decrypt, _prepare, _open];
        _ = RunAsync();
    }

    public ExamSummary Exam { get; }
    public string Title => Exam.Title;
    public IReadOnlyList<LoadingStepViewModel> Steps { get; }

    private string SessionDir => Path.Combine(_shell.Services.Paths.SessionsRoot, _attemptId.ToString("N"));

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RetryCommand))]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    public partial string? ErrorMessage { get; set; }

    private bool CanRetry() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanRetry))]
    private Task RetryAsync() => RunAsync();

    /// <summary>Gives up on this exam: stops what is running and removes the downloaded package.</summary>
    [RelayCommand]
    private void Back()
    {
        _shell.LeaveLoading();
        // A running step removes the folder itself when it sees the cancellation.
        if (!IsBusy)
            WorkspacePreparer.TryDeleteDirectory(SessionDir);
    }

    private async Task RunAsync()
    {
        IsBusy = true;
        ErrorMessage = null;
        foreach (var step in Steps)
        {
            step.State = StepState.Pending;
            step.Detail = null;
        }
        var current = _download;
        ExamSession? session = null;
        try
        {
            var services = _shell.Services;
            current.State = StepState.Running;
            // The bar reports the share already on disk; once the last byte is there the size
            // and digest are checked, which is the verify step.
            var progress = new Progress<double>(p =>
            {
                if (current != _download)
                    return;
                _download.Detail = $"{p:P0}";
                if (p >= 1.0)
                {
                    current = Advance(_download, _verify);
                }
            });
            var file = await services.Downloader.DownloadAsync(Exam, SessionDir, progress, _cancel);
            if (current == _download)
                current = Advance(_download, _verify);
            current = Advance(_verify, _decrypt);

            var (package, packageDir) = await services.Downloader.DecryptAsync(Exam, file, SessionDir, _cancel);
            current = Advance(_decrypt, _prepare);

            session = new ExamSession(package, packageDir, new ExamSessionOptions
            {
                AttemptId = _attemptId,
                Version = Exam.Version,
                Mode = _mode,
                Language = _language,
                SessionDir = SessionDir,
                // Whose attempt this is, kept for the upload even if the sign-in ends meanwhile.
                UserId = services.Api.User?.Id,
            }, services.StartOffice, services.Workspace);
            _cancel.ThrowIfCancellationRequested();
            current = Advance(_prepare, _open);

            await session.StartAsync();
            _open.State = StepState.Done;
            IsBusy = false;
            // The panel is built on the started session, so it shows the open project and its
            // commands; it takes its place from the layout the open applied.
            _windows.ShowTaskPanel(new TaskPanelViewModel(_shell, session, Exam));
            _shell.OnExamStarted(session);
        }
        catch (ApiException ex) when (ex.IsSessionExpired && !_cancel.IsCancellationRequested)
        {
            // The sign-in ended before anything started: the candidate signs in again.
            AppLog.Write($"loading {Exam.ExamId}: the sign-in expired");
            Abandon(session);
            WorkspacePreparer.TryDeleteDirectory(SessionDir);
            IsBusy = false;
            _shell.LeaveLoading(signedOut: true);
        }
        catch (Exception ex) when (ex is OperationCanceledException && _cancel.IsCancellationRequested)
        {
            Abandon(session);
            WorkspacePreparer.TryDeleteDirectory(SessionDir);
            IsBusy = false;
        }
        catch (Exception ex) when (ex is ApiException or PackageException or OfficeException
                                       or ArgumentException or IOException or UnauthorizedAccessException
                                       or InvalidOperationException)
        {
            AppLog.Write($"loading {Exam.ExamId} failed at {current.TitleKey}: {ex}");
            Abandon(session);
            current.State = StepState.Failed;
            current.Detail = ex.Message;
            ErrorMessage = ex switch
            {
                ApiException => Describe(ex),
                PackageException => ex.Message,
                OfficeNotInstalledException => Loc.F("OfficeNotInstalled", AppDisplay.Name(Exam.App)),
                OfficeBusyException => Loc.F("OfficeBusy", AppDisplay.Name(Exam.App)),
                OfficeException => Loc.F("OfficeFailed", ex.Message),
                _ => Loc.F("ErrorUnexpected", ex.Message),
            };
            IsBusy = false;
        }
    }

    /// <summary>A session that did not start is closed; its folder goes with it.</summary>
    private static void Abandon(ExamSession? session) => session?.Dispose();

    private static LoadingStepViewModel Advance(LoadingStepViewModel done, LoadingStepViewModel next)
    {
        done.State = StepState.Done;
        next.State = StepState.Running;
        return next;
    }

    protected override void OnLanguageChanged()
    {
        foreach (var step in Steps)
            step.Refresh();
    }
}
