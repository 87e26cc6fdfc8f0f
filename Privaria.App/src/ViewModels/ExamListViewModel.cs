/*
 * Loads the signed-in user's exams from the API into a bindable list. Each item opens the setup
 * screen for its own exam through the shell. After each successful load, attempts saved offline
 * for that user are flushed. The load runs once from the constructor and again through the refresh
 * command, with IsBusy and ErrorMessage set around each run. The flush outcome is kept so the
 * queue message can be rebuilt in a new language, along with each item's history label.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privaria.App.Api;
using Privaria.App.Services;

namespace Privaria.App.ViewModels;

/// <summary>The exam list — the app's home screen.</summary>
public sealed partial class ExamListViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _shell;

    /// <summary>What the last queue flush did, kept so the message can be rebuilt when the
    /// language changes.</summary>
    private FlushResult? _lastFlush;

    public ExamListViewModel(MainWindowViewModel shell)
    {
        _shell = shell;
        // The task is discarded, so the constructor returns before the first load finishes, and
        // IsBusy shows the load in progress.
        _ = RefreshAsync();
    }

    public ObservableCollection<ExamItemViewModel> Exams { get; } = new();

    public string UserName
    {
        get
        {
            var user = _shell.Services.Api.User;
            // Empty when nobody is logged in; otherwise DisplayName, falling back to Username when
            // it is null.
            return user is null ? "" : user.DisplayName ?? user.Username;
        }
    }

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    public partial string? ErrorMessage { get; set; }

    /// <summary>What the last result-queue flush did, or <c>null</c> when it did nothing.</summary>
    [ObservableProperty]
    public partial string? QueueMessage { get; set; }

    [ObservableProperty]
    public partial bool IsEmpty { get; set; }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var exams = await _shell.Services.Api.ListExamsAsync();
            // Clearing first makes a refresh replace the list rather than append to it; each
            // lambda captures its own exam, so its item opens setup for that exam.
            Exams.Clear();
            foreach (var exam in exams)
                Exams.Add(new ExamItemViewModel(exam, () => _shell.ShowSetup(exam)));
            IsEmpty = Exams.Count == 0;

            // The queue is sent only after the list loaded, so an ApiException from ListExamsAsync
            // skips sending on this refresh.
            await SendQueuedAsync();
        }
        catch (ApiException caught)
        {
            ErrorMessage = Describe(caught);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task LogoutAsync()
    {
        await _shell.Services.Api.LogoutAsync();
        _shell.ShowLogin();
    }

    /// <summary>Send attempts that were saved while the app was offline.</summary>
    private async Task SendQueuedAsync()
    {
        var user = _shell.Services.Api.User;
        // The flush is keyed by user id, so nothing is sent without a logged-in user.
        if (user is null)
            return;

        var api = _shell.Services.Api;
        try
        {
            _lastFlush = await _shell.Services.Queue.FlushAsync(
                user.Id, (submission, ct) => api.SubmitAttemptAsync(submission, ct));
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            AppLog.Write("result queue could not be read: " + caught.Message);
            return;
        }

        AppLog.Write($"result queue: {_lastFlush.Sent} sent, {_lastFlush.Rejected} rejected, {_lastFlush.Remaining} waiting");
        UpdateQueueMessage();
    }

    /// <summary>
    /// Waiting entries take precedence: Sent 2 with Remaining 1 shows QueueWaiting with 1, while
    /// Remaining 0 and Sent 0, or no flush yet, clears the message.
    /// </summary>
    private void UpdateQueueMessage() =>
        QueueMessage = _lastFlush switch
        {
            { Remaining: > 0 } f => Loc.F("QueueWaiting", f.Remaining),
            { Sent: > 0 } f => Loc.F("QueueSent", f.Sent),
            _ => null,
        };

    protected override void OnLanguageChanged()
    {
        // The queue message and each exam's run history label change with the language too.
        UpdateQueueMessage();
        foreach (var exam in Exams)
            exam.Refresh();
    }
}
