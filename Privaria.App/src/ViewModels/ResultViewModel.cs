using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Privaria.App.ViewModels;

/// <summary>
/// The finished attempt: skill table, verdict, the task list. The attempt is sent by enqueueing
/// it and flushing the queue.
/// </summary>
public sealed partial class ResultViewModel : ViewModelBase
{
    private enum SendState { Sending, Sent, Queued, Rejected, NotStored }

    private readonly MainWindowViewModel _shell;
    private readonly Services.ExamSession _session;
    private readonly Api.ExamSummary _exam;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Score), nameof(ScoreText), nameof(Passed), nameof(Verdict), nameof(Counts),
        nameof(Skills), nameof(HasErrors))]
    public partial Services.ExamOutcome Outcome { get; set; }
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(BackToListCommand))] public partial bool IsBusy { get; set; }
    [ObservableProperty] public partial string? ErrorMessage { get; set; }

    /// <summary>
    /// The status reads Sending until SendAsync completes.
    /// </summary>
    private SendState _sendState = SendState.Sending;

    public ResultViewModel(
        MainWindowViewModel shell,
        Services.ExamSession session,
        Api.ExamSummary exam,
        Services.ExamOutcome outcome)
    {
        _shell = shell;
        _session = session;
        _exam = exam;
        Outcome = outcome;
        Tasks = new System.Collections.ObjectModel.ObservableCollection<ResultTaskViewModel>(
            outcome.Tasks.Select(t => new ResultTaskViewModel(this, t, session.Options.Language)));
    }

    public string Title => _exam.Title;
    /// <summary>The line under the heading: the exam and the mode it was taken in.</summary>
    public string Summary => $"{Title} · {ModeLabel}";
    public string ModeLabel => Services.Loc.T(
        Outcome.Mode == Api.AttemptMode.Practice ? "ModePractice" : "ModeExam");
    public int Score => Outcome.Score;
    public string ExamDurationText => Services.Loc.F("ResultDuration",
        ((int)Outcome.Duration.TotalHours).ToString("00", System.Globalization.CultureInfo.InvariantCulture)
        + Outcome.Duration.ToString(@"\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture));
    public string ScoreText => $"{Outcome.Score} / {Outcome.MaxScore}";
    public bool Passed => Outcome.Passed;
    public string Verdict => Services.Loc.F(
        Outcome.Passed ? "ResultPassed" : "ResultFailed", Outcome.PassScore);
    public string Counts => Services.Loc.F(
        "ResultCounts", Outcome.PassedCount, Outcome.FailedCount, Outcome.ErrorCount);
    /// <summary>True when at least one check ended in an error.</summary>
    public bool HasErrors => Outcome.ErrorCount > 0;

    /// <summary>
    /// Rebuilt on each read, so raising Skills after a language change re-localizes the rows. An
    /// empty skill name is shown under the localized "other" label.
    /// </summary>
    public IReadOnlyList<SkillRow> Skills => Outcome.Skills
        .Select(s => new SkillRow(
            s.Skill.Length == 0 ? Services.Loc.T("SkillOther") : s.Skill,
            $"{s.Points} / {s.MaxPoints}",
            $"{s.Passed}/{s.Total}"))
        .ToList();

    public System.Collections.ObjectModel.ObservableCollection<ResultTaskViewModel> Tasks { get; }

    public string SendStatus => _sendState switch
    {
        SendState.Sent => Services.Loc.T("SendSent"),
        SendState.Queued => Services.Loc.T("SendQueued"),
        SendState.Rejected => Services.Loc.T("SendRejected"),
        SendState.NotStored => Services.Loc.T("SendNotStored"),
        _ => Services.Loc.T("SendSending"),
    };

    /// <summary>Enqueue the attempt and flush the queue; the outcome is shown as the send status.</summary>
    public async Task SendAsync()
    {
        // The user the attempt was started by: the sign-in may have expired during a long exam.
        var userId = _session.Options.UserId;
        // Built before the try so the catch can log the attempt id.
        var submission = Outcome.ToSubmission(_session.Options.AttemptId, _session.Options.Version);
        var stored = false;
        try
        {
            if (userId is null)
                throw new Api.ApiException(System.Net.HttpStatusCode.Unauthorized,
                    "unauthorized", "not signed in");
            _shell.Services.Queue.Enqueue(userId, submission);
            stored = true;
            // Signed out meanwhile: the result stays queued until this user's next exam-list
            // refresh sends it.
            if (_shell.Services.Api.User?.Id != userId)
                throw new Api.ApiException(System.Net.HttpStatusCode.Unauthorized,
                    "unauthorized", "not signed in");
            var api = _shell.Services.Api;
            var drained = await _shell.Services.Queue.FlushAsync(
                userId, (s, ct) => api.SubmitAttemptAsync(s, ct));
            var stillQueued = _shell.Services.Queue.Pending(userId)
                .Any(p => p.Submission.AttemptId == submission.AttemptId);
            // The drained counts cover every pending attempt of this user, not just this one. If
            // this attempt is still queued, that decides. Otherwise Rejected appears only when
            // nothing was sent, e.g. Rejected 1, Sent 0 gives Rejected, but Rejected 1, Sent 2
            // gives Sent.
            _sendState = stillQueued ? SendState.Queued
                : drained.Rejected > 0 && drained.Sent == 0 ? SendState.Rejected : SendState.Sent;
            Services.AppLog.Write(
                $"attempt {submission.AttemptId}: {_sendState} (score {submission.Score})");
        }
        catch (Exception ex) when (ex is Api.ApiException or IOException
                                       or UnauthorizedAccessException)
        {
            Services.AppLog.Write($"attempt {submission.AttemptId} not sent: {ex.Message}");
            // Queued only when the enqueue went through: with no user, or a failed write, there is
            // nothing for a later flush to send.
            _sendState = stored ? SendState.Queued : SendState.NotStored;
        }
        // SendStatus is computed, so the view only updates when this is raised after either path.
        OnPropertyChanged(nameof(SendStatus));
    }

    [RelayCommand]
    private void Review() => _shell.ShowReview(this);

    // Leaving waits until a regrade has finished.
    private bool CanLeave() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanLeave))]
    private void BackToList() => _shell.LeaveAttempt();

    internal async Task RegradeAsync(ResultTaskViewModel task)
    {
        IsBusy = true;
        ErrorMessage = null;
        try
        {
            await _session.RegradeTaskAsync(task.Outcome.Ref);
            // Session.Outcome holds the regraded result.
            if (_session.Outcome is { } outcome)
            {
                // Assigning Outcome raises the dependent properties listed on it.
                Outcome = outcome;
                foreach (var row in Tasks)
                    row.Update(outcome.Tasks.Single(t => t.Ref == row.Outcome.Ref));
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException
                                       or UnauthorizedAccessException)
        {
            ErrorMessage = Services.Loc.F("ErrorUnexpected", ex.Message);
        }
        finally
        {
            // Clearing IsBusy here re-enables BackToList even when the regrade throws.
            IsBusy = false;
        }
    }

    protected override void OnLanguageChanged()
    {
        foreach (var name in new[] { nameof(ModeLabel), nameof(Summary), nameof(ExamDurationText), nameof(Verdict), nameof(Counts),
                                     nameof(Skills), nameof(SendStatus) })
            OnPropertyChanged(name);
        // Re-applying each row's own outcome refreshes its localized text.
        foreach (var row in Tasks)
            row.Update(row.Outcome);
    }
}

/// <summary>One skill-table line, already formatted for the grid.</summary>
public sealed record SkillRow(string Name, string Points, string Tasks);
