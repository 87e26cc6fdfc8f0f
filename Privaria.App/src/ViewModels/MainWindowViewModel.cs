using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privaria.App.Api;
using Privaria.App.Services;

namespace Privaria.App.ViewModels;

/// <summary>
/// The main window: which page is shown, the update banner and the version footer. Every screen
/// navigates through it (its <c>_shell</c>).
/// </summary>
public sealed partial class MainWindowViewModel : ViewModelBase
{
    private readonly IShellWindows _windows;
    private readonly IAppUpdater _updater;

    /// <summary>The exam session of the attempt in progress (panel open or result shown), if any.</summary>
    private ExamSession? _session;

    /// <summary>Cancels the loading of an exam that is still being prepared.</summary>
    private CancellationTokenSource? _loadingCancel;

    /// <summary>The version the update check found, or null.</summary>
    private string? _updateVersion;

    public MainWindowViewModel(AppServices services, IShellWindows windows, IAppUpdater updater)
    {
        Services = services;
        _windows = windows;
        _updater = updater;
        // Raised on whatever thread the failing request ran on.
        services.Api.SessionExpired += OnSessionExpired;
        _ = StartAsync();
        // Not installed (dev runs, Linux): no check at all, the banner stays hidden.
        if (_updater.CanUpdate)
            _ = CheckForUpdateAsync();
    }

    public AppServices Services { get; }

    /// <summary>The page shown in the window, through ViewLocator; null while start-up decides.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InstallUpdateCommand))]
    public partial ViewModelBase? CurrentPage { get; set; }

    /// <summary>
    /// The page left behind is detached from the localizer, except a result page kept under the
    /// review that shows it (Review's Back shows the same instance again).
    /// </summary>
    partial void OnCurrentPageChanged(ViewModelBase? oldValue, ViewModelBase? newValue)
    {
        if (oldValue is null || (newValue is ReviewViewModel review && review.Result == oldValue))
            return;
        oldValue.Detach();
    }

    public string AppVersion => Loc.F("AppVersion", AppUpdater.CurrentVersion);

    [ObservableProperty]
    public partial bool IsUpdateAvailable { get; set; }

    public string UpdateText => _updateVersion is null ? "" : Loc.F("UpdateAvailable", _updateVersion);

    /// <summary>Download progress or the update's error; null otherwise.</summary>
    [ObservableProperty]
    public partial string? UpdateStatus { get; set; }

    /// <summary>Resume the stored sign-in if there is one, otherwise ask for it.</summary>
    private async Task StartAsync()
    {
        try
        {
            if (await Services.Api.TryResumeAsync())
            {
                ShowExamList();
                return;
            }
            ShowLogin();
        }
        catch (ApiException caught)
        {
            // The server could not be reached; the stored token stays for the next try.
            AppLog.Write($"resume failed: {caught.Code}");
            ShowLogin(() => Describe(caught));
        }
    }

    public void ShowLogin(Func<string>? message = null) => CurrentPage = new LoginViewModel(this, message);

    public void ShowExamList() => CurrentPage = new ExamListViewModel(this);

    public void ShowSetup(ExamSummary exam) => CurrentPage = new ExamSetupViewModel(this, exam);

    /// <summary>The loading page for the chosen exam; it hands the started attempt back through
    /// <see cref="OnExamStarted"/>.</summary>
    public void StartLoading(ExamSummary exam, AttemptMode mode, string language)
    {
        _loadingCancel = new CancellationTokenSource();
        CurrentPage = new LoadingViewModel(this, _windows, exam, mode, language, _loadingCancel.Token);
    }

    /// <summary>The loading page's Back: stops the loading and returns to the list, or to sign-in
    /// when the sign-in expired during the loading.</summary>
    public void LeaveLoading(bool signedOut = false)
    {
        _loadingCancel?.Cancel();
        _loadingCancel = null;
        if (signedOut)
            ShowLogin(() => Loc.T("ErrorSessionExpired"));
        else
            ShowExamList();
    }

    /// <summary>The attempt is open in the task panel; from here on it is this window's to end.</summary>
    public void OnExamStarted(ExamSession session)
    {
        _loadingCancel = null;
        _session = session;
    }

    /// <summary>
    /// The attempt ended (finished or timed out): the panel closes, the result is shown and sent.
    /// The session stays for the result's regrade and the review until the candidate leaves.
    /// </summary>
    public void OnExamFinished(ExamSession session, ExamSummary exam, ExamOutcome outcome)
    {
        _windows.CloseTaskPanel();
        var result = new ResultViewModel(this, session, exam, outcome);
        CurrentPage = result;
        _ = result.SendAsync();
    }

    public void ShowResult(ResultViewModel result) => CurrentPage = result;

    public void ShowReview(ResultViewModel result) => CurrentPage = new ReviewViewModel(this, result);

    /// <summary>Back to a refreshed list: the session closes and removes its folder.</summary>
    public void LeaveAttempt()
    {
        _session?.Dispose();
        _session = null;
        ShowExamList();
    }

    /// <summary>
    /// A refused refresh token ends the sign-in. During an attempt nothing is interrupted: the
    /// next call after it (the list refresh on the way back) raises this again.
    /// </summary>
    private void OnSessionExpired(object? sender, EventArgs e)
    {
        if (Dispatcher.UIThread.CheckAccess())
            ShowLoginAfterExpiry();
        else
            Dispatcher.UIThread.Post(ShowLoginAfterExpiry);
    }

    private void ShowLoginAfterExpiry()
    {
        if (_session is not null || _loadingCancel is not null || CurrentPage is LoginViewModel)
            return;
        AppLog.Write("session expired");
        ShowLogin(() => Loc.T("ErrorSessionExpired"));
    }

    /// <summary>
    /// The single end of an attempt's resources, at exit: stops a loading in progress, closes the
    /// task panel and disposes the session (which closes Office and removes its folder).
    /// </summary>
    public void EndSession()
    {
        _loadingCancel?.Cancel();
        _loadingCancel = null;
        if (_session is null)
            return;
        _windows.CloseTaskPanel();
        _session.Dispose();
        _session = null;
    }

    private async Task CheckForUpdateAsync()
    {
        try
        {
            var version = await _updater.CheckAsync();
            if (version.Length == 0)
                return;
            _updateVersion = version;
            OnPropertyChanged(nameof(UpdateText));
            IsUpdateAvailable = true;
        }
        catch (Exception caught)
        {
            // An unreachable feed changes nothing: the app works as it is.
            AppLog.Write($"update check failed: {caught.Message}");
        }
    }

    /// <summary>Only from sign-in or the exam list, never during an attempt.</summary>
    private bool CanInstallUpdate() => CurrentPage is LoginViewModel or ExamListViewModel;

    [RelayCommand(CanExecute = nameof(CanInstallUpdate))]
    private async Task InstallUpdateAsync()
    {
        try
        {
            UpdateStatus = Loc.F("UpdateDownloading", 0);
            await _updater.DownloadAsync(p => Dispatcher.UIThread.Post(() => UpdateStatus = Loc.F("UpdateDownloading", p)));
            AppLog.Write($"update {_updateVersion}: restarting");
            _updater.RestartIntoUpdate();
        }
        catch (Exception caught)
        {
            AppLog.Write($"update failed: {caught.Message}");
            UpdateStatus = Loc.F("UpdateFailed", caught.Message);
        }
    }

    [RelayCommand]
    private void DismissUpdate() => IsUpdateAvailable = false;

    protected override void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(AppVersion));
        OnPropertyChanged(nameof(UpdateText));
    }
}
