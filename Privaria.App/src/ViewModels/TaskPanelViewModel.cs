using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Office.Windows;
using Privaria.Office.Windows.Win32;

namespace Privaria.App.ViewModels;

/// <summary>The docked task panel.
/// It fronts a single exam session: switching between projects changes only what the panel
/// shows, never the session nor the timer.
///
/// The panel is deliberately non-modal at its edges - it floats over the working area of
/// the Office application, so every overlay it raises (settings, help, confirmations) is
/// a layer *inside* the panel rather than a child window, and never steals focus from the
/// job in hand.</summary>
public sealed partial class TaskPanelViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _shell;
    private readonly ExamSummary _exam;
    private readonly DispatcherTimer _clock;
    private Func<Task>? _confirmAction;
    private bool _finishing;

    /// <summary>Overview content shared by the top, bottom and closed-project panels.</summary>
    public ObservableCollection<SummaryItemViewModel> SummaryItems { get; } = [];

    /// <summary>The interface languages the user can switch to at run time.
    /// Exposed as <see cref="LanguageOption"/> rows instead of raw codes so the settings
    /// dialog can show each language in its own name.</summary>
    public IReadOnlyList<LanguageOption> UiLanguages { get; } =
        Localizer.SupportedLanguages.Select(LanguageOption.For).ToList();

    public TaskPanelViewModel(MainWindowViewModel shell, ExamSession session, ExamSummary exam)
    {
        _shell = shell;
        _exam  = exam;
        Session = session;

        TaskFontSize = shell.Services.Preferences.TaskFontSize;

        // Paired with the unsubscribe in Close, which is the only place it is removed.
        session.LayoutApplied += OnLayoutApplied;

        // The interval is one second at Background priority, so input and rendering are dispatched
        // ahead of the clock refresh.
        _clock = new DispatcherTimer(
            TimeSpan.FromSeconds(1),
            DispatcherPriority.Background,
            async (_, _) => await TickAsync());
        _clock.Start();

        RefreshAll();
    }

    public ExamSession Session { get; }

    /// <summary>Raised when the panel may have moved (Top ↔ Bottom, or the work area
    /// changed), so the window can repeat the fence adjustment without the
    /// view model reaching into the window.</summary>
    public event EventHandler<LayoutResult>? PlacementChanged;

    public string ExamTitle => _exam.Title;
    public bool IsPractice => Session.IsPractice;

    public string ModeLabel => Loc.T(IsPractice ? "ModePractice" : "ModeExam");

    // ---------------- Navigation ----------------

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(PreviousTaskCommand), nameof(NextTaskCommand))]
    private int taskIndex;

    private ExamProject Project => Session.CurrentProject;
    /// <summary>
    /// Requires every project to have at least one task. With none, the upper bound is -1 and
    /// Math.Clamp throws because the maximum is below the minimum.
    /// </summary>
    private ExamTask CurrentTask => Project.Tasks[Math.Clamp(TaskIndex, 0, Project.Tasks.Count - 1)];
    private TaskRef CurrentRef => new(Project.ProjectId, CurrentTask.TaskId);

    public string ProjectLabel => Loc.F("ProjectXofY", Session.CurrentProjectIndex + 1, Session.Package.Projects.Count);
    public string ProjectTitle => Text(Project.Title) ?? Project.ProjectId;
    public string? ProjectIntro => Project.Intro is { } intro ? Text(intro) : null;

    public string TaskLabel => Loc.F("TaskXofY", TaskIndex + 1, Project.Tasks.Count);
    public string TaskPrompt => Text(CurrentTask.Prompt) ?? "";

    // A hint belongs to an answer that is known and definite, so it only exists in practice.
    // In exam mode the property is null and the question panel has no hint
    // affordance - "Na závěrečné zkoušce systém nenabízí" is honoured by construction.
    public string? TaskHint => IsPractice && CurrentTask.Hint is { } hint ? Text(hint) : null;
    public bool HasHint => TaskHint is not null;

    [ObservableProperty]
    private bool isHintVisible;

    public bool IsMarkedComplete => Session.MarksOf(CurrentRef).Complete;
    public bool IsMarkedForReview => Session.MarksOf(CurrentRef).Review;
    public bool IsFeedbackFlagged => Session.MarksOf(CurrentRef).FeedbackFlagged;

    [ObservableProperty]
    private double taskFontSize;

    // ---------------- Results (practice only) ----------------

    private TaskResult? CurrentResult => IsPractice ? Session.ResultOf(CurrentRef) : null;
    /// <summary>
    /// This is always false in exam mode, because CurrentResult is only looked up in practice.
    /// </summary>
    public bool HasResult => CurrentResult is not null;

    public string? ResultText => CurrentResult?.Status switch
    {
        GradeStatus.Pass => Loc.T("StatusPass"),
        GradeStatus.Fail => Loc.T("StatusFail"),
        GradeStatus.Error => Loc.T("StatusError"),
        _ => null
    };

    public bool IsResultPass => CurrentResult?.Status == GradeStatus.Pass;
    public bool IsResultFail => CurrentResult?.Status == GradeStatus.Fail;
    public bool IsResultError => CurrentResult?.Status == GradeStatus.Error;

    // Only the problems are listed: a student opening a passing task wants to see that it
    // passed, not three columns of "detekováno ok". Before a grading run the result has no
    // checks at all, so the panel falls back to the status line alone.
    public string? ResultDetails => CurrentResult is { } result
        ? string.Join(Environment.NewLine,
            result.Checks.Where(c => c.Status != GradeStatus.Pass).Select(c => "• " + c.Message))
        : null;

    [ObservableProperty]
    private string? projectGradeSummary;

    // ---------------- Timer ----------------

    public string TimerLabel => Loc.T(Session.Timer.Limit is null ? "TimeElapsed" : "TimeRemaining");

    /// <summary>
    /// Without a limit Remaining is null and elapsed time is shown, matching TimerLabel.
    /// </summary>
    public string TimerText =>
        Format(Session.Timer.Remaining ?? Session.Timer.Elapsed);

    /// <summary>
    /// Always false without a time limit, since Remaining is then null.
    /// </summary>
    public bool IsTimeLow =>
        Session.Timer.Remaining is { } left && left < TimeSpan.FromMinutes(5);

    // ---------------- State ----------------

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsIdle))]
    [NotifyCanExecuteChangedFor(
        nameof(SubmitProjectCommand), nameof(RestartProjectCommand), nameof(GradeProjectCommand),
        nameof(GradeTaskCommand), nameof(RegradeTaskCommand), nameof(FinishCommand),
        nameof(ConfirmYesCommand), nameof(RestoreLayoutCommand), nameof(TogglePanelPositionCommand),
        nameof(ReopenProjectCommand))]
    private string? busyText;

    public bool IsIdle => BusyText is null;

    [ObservableProperty]
    private string? errorMessage;

    [ObservableProperty, NotifyPropertyChangedFor(
        nameof(IsConfirmVisible), nameof(IsHelpVisible), nameof(IsFeedbackVisible),
        nameof(IsSettingsVisible), nameof(IsOverlayVisible))]
    private PanelOverlay overlay;

    public bool IsOverlayVisible => Overlay != PanelOverlay.None;
    public bool IsConfirmVisible => Overlay == PanelOverlay.Confirm;
    public bool IsHelpVisible => Overlay == PanelOverlay.Help;
    public bool IsFeedbackVisible => Overlay == PanelOverlay.Feedback;
    public bool IsSettingsVisible => Overlay == PanelOverlay.Settings;

    [ObservableProperty]
    private string? confirmText;

    [ObservableProperty]
    private string feedbackNote = "";

    public bool CanReopen =>
        Session.State == ExamState.InProgress && !Session.IsProjectOpen;

    public bool IsAllSubmitted => Session.State == ExamState.AllSubmitted;
    public bool CanWork => Session.State == ExamState.InProgress;

    [ObservableProperty]
    private bool isSummaryVisible;

    /// <summary>The language of the panel itself - changes the whole interface,
    /// never the task text, so a student can re-read a prompt in Czech while working in
    /// English, which is the point of exposing both.</summary>
    public LanguageOption UiLanguage
    {
        get => LanguageOption.For(Localizer.Instance.Language);
        set
        {
            // A null value from the binding is ignored, and choosing the current language does
            // nothing.
            if (value is not null && value.Code != Localizer.Instance.Language)
            {
                _shell.Services.SetUiLanguage(value.Code);
                // The getter reads the localizer, so the change must be raised after the switch.
                OnPropertyChanged();
            }
        }
    }

    /// <summary>Top or bottom, by the point it makes rather than by its two internal names.
    /// The settings row toggles this.</summary>
    public string PanelPositionLabel => Loc.T(Session.Layout.Panel == PanelPosition.Top
        ? "PanelMoveTop" : "PanelMoveBottom");

    // ---------------- Commands ----------------

    private bool CanGoPrevious() => TaskIndex > 0;
    private bool CanGoNext() => TaskIndex < Project.Tasks.Count - 1;

    [RelayCommand(CanExecute = nameof(CanGoPrevious))]
    private void PreviousTask() => GoToTask(TaskIndex - 1);

    [RelayCommand(CanExecute = nameof(CanGoNext))]
    private void NextTask() => GoToTask(TaskIndex + 1);

    [RelayCommand]
    private void ToggleComplete() =>
        UpdateMarks(m => m with { Complete = !m.Complete });

    [RelayCommand]
    private void ToggleReview() =>
        UpdateMarks(m => m with { Review = !m.Review });

    [RelayCommand]
    private void ToggleHint() => IsHintVisible = !IsHintVisible;

    [RelayCommand]
    private void ShowFeedback()
    {
        // Opens with the stored note, or an empty box when there is none.
        FeedbackNote = Session.MarksOf(CurrentRef).FeedbackNote ?? "";
        Overlay = PanelOverlay.Feedback;
    }

    [RelayCommand]
    private void SaveFeedback()
    {
        // Saving a note always flags the task: a note with the flag removed would be
        // invisible to the evaluator, which is exactly what the flag exists to prevent.
        var note = FeedbackNote.Trim();
        // A note that is empty after trimming is stored as null, while the task is still flagged.
        UpdateMarks(m => m with { FeedbackFlagged = true, FeedbackNote = note.Length == 0 ? null : note });
        Overlay = PanelOverlay.None;
    }

    [RelayCommand]
    private void ClearFeedback()
    {
        UpdateMarks(m => m with { FeedbackFlagged = false, FeedbackNote = null });
        Overlay = PanelOverlay.None;
    }

    [RelayCommand]
    private void ShowHelp() => Overlay = PanelOverlay.Help;

    [RelayCommand]
    private void ShowSettings() => Overlay = PanelOverlay.Settings;

    [RelayCommand]
    private void CloseOverlay() => Overlay = PanelOverlay.None;

    [RelayCommand]
    private void IncreaseFont() => SetFontSize(TaskFontSize + 1);

    [RelayCommand]
    private void DecreaseFont() => SetFontSize(TaskFontSize - 1);

    [RelayCommand]
    private void OpenCalculator() => AppServices.OpenCalculator();

    [RelayCommand]
    private void GoToSummary()
    {
        BuildSummary();
        Overlay = PanelOverlay.None;
        IsSummaryVisible = true;
    }

    [RelayCommand]
    private void ReturnToTask()
    {
        // Once everything is submitted or the exam is finished, the summary cannot be left for a
        // task.
        if (Session.State == ExamState.InProgress)
            IsSummaryVisible = false;
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private void SubmitProject()
    {
        Confirm(Loc.T("ConfirmSubmit"), async () =>
        {
            await RunAsync("BusySubmitting", Session.SubmitProjectAsync);
            // The next project starts from its first task.
            GoToTask(0);
            ProjectGradeSummary = null;
            // Once the last project is submitted, there is no task left to show, so the panel goes
            // to the summary.
            if (Session.State == ExamState.AllSubmitted)
                GoToSummary();
            RefreshAll();
        });
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private void RestartProject()
    {
        Confirm(Loc.T("ConfirmRestart"), async () =>
        {
            await RunAsync("BusyRestarting", Session.RestartProjectAsync);
            ProjectGradeSummary = null;
            RefreshAll();
        });
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task GradeProjectAsync()
    {
        ProjectResult? result = null;
        // The result is assigned inside the lambda, so it remains null on a caught failure. The
        // previous ProjectGradeSummary is then left untouched.
        await RunAsync("BusyGrading", async () => result = await Session.GradeProjectAsync());

        if (result is not null)
        {
            // For example, 5 tasks with 3 passing and 1 error produce the arguments (3, 5, 1).
            var passed = result.Tasks.Count(t => t.Status == GradeStatus.Pass);
            var errors = result.Tasks.Count(t => t.Status == GradeStatus.Error);
            ProjectGradeSummary = Loc.F("ProjectGradeSummary", passed, result.Tasks.Count, errors);
        }
        RefreshAll();
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task GradeTaskAsync()
    {
        // Captured before the await because navigation commands do not depend on IsIdle. The user
        // can move to another task while grading runs, and the grade must still go to the task
        // shown when the command was issued.
        var taskId = CurrentTask.TaskId;
        await RunAsync("BusyGrading", () => Session.GradeTaskAsync(taskId));
        RefreshAll();
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task RegradeTaskAsync()
    {
        // Captured up front for the same reason as in GradeTaskAsync: the shown task may change
        // during the await.
        var task = CurrentRef;
        await RunAsync("BusyGrading", () => Session.RegradeTaskAsync(task));
        RefreshAll();
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private Task RestoreLayoutAsync() => RunAsync("BusyLayout", () => Session.ApplyLayoutAsync(null));

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task TogglePanelPositionAsync()
    {
        // Copies the current layout and changes only the panel position.
        var flipped = Session.Layout with
        {
            Panel = Session.Layout.Panel == PanelPosition.Top ? PanelPosition.Bottom : PanelPosition.Top,
        };
        await RunAsync("BusyLayout", () => Session.ApplyLayoutAsync(flipped));
        // The label reads Session.Layout, so it shows whatever layout the session holds, even if
        // applying the flipped one failed.
        OnPropertyChanged(nameof(PanelPositionLabel));
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task ReopenProjectAsync()
    {
        await RunAsync("BusyOpening", Session.ReopenProjectAsync);
        RefreshAll();
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private void Finish()
    {
        var text = Session.State == ExamState.AllSubmitted
            ? Loc.T("ConfirmFinish")
            : Loc.T("ConfirmFinishEarly");
        Confirm(text, FinishAsync); // navigation to Results happens via OnExamFinished
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task ConfirmYesAsync()
    {
        // Clear the dialog before running the action: the action raises a modal of its own
        // (Word's Save prompt, our own error window), and a confirmation still showing
        // underneath it would look like two questions at once.
        var action = _confirmAction;
        _confirmAction = null;
        Overlay = PanelOverlay.None;
        if (action is not null)
            await action();
    }

    [RelayCommand]
    private void ConfirmNo()
    {
        _confirmAction = null;
        Overlay = PanelOverlay.None;
    }

    private void Confirm(string text, Func<Task> action)
    {
        ConfirmText = text;
        _confirmAction = action;
        Overlay = PanelOverlay.Confirm;
    }

    // ---------------- Async plumbing ----------------

    /// <summary>Busy + error state around an action, so the panel reports a save failure or
    /// a modal Word dialog instead of swallowing them. Only the UI's own failure modes are
    /// caught - a programming error must still surface, because it masks itself as a retry.</summary>
    private async Task RunAsync(string busyKey, Func<Task> action)
    {
        // A new action clears the previous error. A non-null BusyText also disables every command
        // gated on IsIdle until the finally block runs.
        BusyText = Loc.T(busyKey);
        ErrorMessage = null;
        try
        {
            await action();
        }
        catch (Exception ex) when (ex is OfficeException or IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            AppLog.Write($"{busyKey} failed: {ex}");
            ErrorMessage = ex is OfficeBusyException
                ? Loc.F("OfficeBusy", AppDisplay.Name(_exam.App))
                : Loc.F("OfficeFailed", ex.Message);
        }
        finally
        {
            // Runs even for exceptions the filter lets through, so the panel never stays stuck in
            // a busy state.
            BusyText = null;
        }
    }

    private async Task FinishAsync()
    {
        // Set by either FinishAsync or TickAsync, so a second confirmation or an expiring timer
        // cannot finish the same session twice.
        if (_finishing)
            return;
        _finishing = true;

        ExamOutcome? outcome = null;
        await RunAsync("BusyFinishing", async () => outcome = await Session.FinishAsync());

        // Stays null when RunAsync caught one of its listed exceptions, as well as when
        // Session.FinishAsync itself returned null.
        if (outcome is null)
        {
            // Nothing was committed (cancelled, or the save failed) - the student stays
            // exactly where they were and may try again.
            _finishing = false;
            return;
        }

        // Stop the clock and unsubscribe before handing over, so no tick or layout event reaches a
        // panel for a session that has already ended.
        Close();
        _shell.OnExamFinished(Session, _exam, outcome);
    }

    private async Task TickAsync()
    {
        RefreshClock();

        // The DispatcherTimer keeps ticking every second while CheckTimeAsync is awaited, so
        // without this flag each tick would start another time-out finish. The flag is shared with
        // FinishAsync, so a manual finish and the deadline never run together.
        if (_finishing || !Session.Timer.IsExpired)
            return;

        // Time is up (the deadline resolves as a transaction, so the student's
        // work was already saved - this only ends the exam and produces the report).
        _finishing = true;
        // A grading or layout action still running keeps its busy state: the tick neither takes
        // it over nor clears it.
        var ownsBusy = IsIdle;
        if (ownsBusy)
            BusyText = Loc.T("BusyTimeUp");
        try
        {
            if (await Session.CheckTimeAsync() && Session.Outcome is { } outcome)
            {
                Close();
                _shell.OnExamFinished(Session, _exam, outcome);
                return;
            }
        }
        catch (Exception ex) when (ex is OfficeException or IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // The deadline must still end the exam even when the final save failed: the
            // panel says so, and the next save attempt (manual or the next tick) retries.
            AppLog.Write($"finishing at time-out failed: {ex}");
            ErrorMessage = Loc.F("OfficeFailed", ex.Message);
        }
        // Reaching here means the exam did not end, either because CheckTimeAsync returned false,
        // no outcome was set, or the save threw. Clearing the flag, and the busy state the tick
        // set, lets the next tick, one second later, try again.
        if (ownsBusy)
            BusyText = null;
        _finishing = false;
    }

    private void Close()
    {
        _clock.Stop();
        Session.LayoutApplied -= OnLayoutApplied;
        Detach();
    }

    /// <summary>
    /// Post moves the notification onto the UI thread, whichever thread the session raised
    /// LayoutApplied on.
    /// </summary>
    private void OnLayoutApplied(object? sender, LayoutResult layout) =>
        Dispatcher.UIThread.Post(() => PlacementChanged?.Invoke(this, layout));

    // ---------------- Navigation & marks ----------------

    private void GoToTask(int index)
    {
        TaskIndex = Math.Clamp(index, 0, Project.Tasks.Count - 1);
        // Each task opens with its hint hidden.
        IsHintVisible = false;
        RefreshTask();
    }

    internal void OpenFromSummary(int projectIndex, int taskIndex)
    {
        // Only tasks of the open project can be opened from the summary, which matches the flag
        // passed to each row in BuildSummary.
        if (Session.State != ExamState.InProgress || projectIndex != Session.CurrentProjectIndex)
            return;
        IsSummaryVisible = false;
        GoToTask(taskIndex);
    }

    private void UpdateMarks(Func<TaskMarks, TaskMarks> change)
    {
        if (Session.State == ExamState.Finished)
            return; // Review is read-only

        Session.SetMarks(CurrentRef, change(Session.MarksOf(CurrentRef)));
        OnPropertyChanged(nameof(IsMarkedComplete));
        OnPropertyChanged(nameof(IsMarkedForReview));
        OnPropertyChanged(nameof(IsFeedbackFlagged));
    }

    private void SetFontSize(double size)
    {
        // The size is kept within 11 to 26, so further presses at either end change nothing. The
        // clamped value, not the requested one, is what gets saved.
        TaskFontSize = Math.Clamp(size, 11, 26);
        var value = TaskFontSize;
        _shell.Services.UpdatePreferences(p => p with { TaskFontSize = value });
    }

    private void BuildSummary()
    {
        SummaryItems.Clear();

        var package = Session.Package;
        for (var projectIndex = 0; projectIndex < package.Projects.Count; projectIndex++)
        {
            var project = package.Projects[projectIndex];
            // A submitted project reports Submitted even if it is the current index.
            var status = Session.IsSubmitted(projectIndex)
                ? Loc.T("SummarySubmitted")
                : projectIndex == Session.CurrentProjectIndex && Session.State == ExamState.InProgress
                    ? Loc.T("SummaryOpen")
                    : Loc.T("SummaryNotStarted");

            for (var taskIndex = 0; taskIndex < project.Tasks.Count; taskIndex++)
            {
                var marks = Session.MarksOf(new TaskRef(project.ProjectId, project.Tasks[taskIndex].TaskId));
                // A C# for loop has one variable shared across all iterations, unlike foreach, so
                // the lambda below needs its own copies; capturing projectIndex and taskIndex
                // directly would make every entry open the final values.
                var taskProjectIndex = projectIndex;
                var taskIndexCopy = taskIndex;
                SummaryItems.Add(new SummaryItemViewModel(
                    Loc.F("SummaryTaskLabel", projectIndex + 1, Text(project.Title) ?? project.ProjectId, taskIndex + 1),
                    status,
                    marks.Complete,
                    marks.Review,
                    marks.FeedbackFlagged,
                    projectIndex == Session.CurrentProjectIndex && Session.State == ExamState.InProgress,
                    () => OpenFromSummary(taskProjectIndex, taskIndexCopy)));
            }
        }

        OnPropertyChanged(nameof(IsAllSubmitted));
    }

    // ---------------- Refreshing ----------------

    private void RefreshAll()
    {
        // A project change can leave TaskIndex beyond the new project's task count, so it is
        // pulled back into range before any task property is read.
        TaskIndex = Math.Clamp(TaskIndex, 0, Project.Tasks.Count - 1);

        foreach (var name in new[]
        {
            nameof(ProjectLabel), nameof(ProjectTitle), nameof(ProjectIntro), nameof(CanReopen),
            nameof(IsAllSubmitted), nameof(CanWork), nameof(ModeLabel), nameof(PanelPositionLabel),
        })
            OnPropertyChanged(name);

        RefreshTask();
        RefreshClock();
        // NotifyCanExecuteChangedFor fires only when TaskIndex itself changes. A new project with
        // a different task count needs the buttons re-evaluated explicitly.
        PreviousTaskCommand.NotifyCanExecuteChanged();
        NextTaskCommand.NotifyCanExecuteChanged();
    }

    private void RefreshTask()
    {
        foreach (var name in new[]
        {
            nameof(TaskLabel), nameof(TaskPrompt), nameof(TaskHint), nameof(HasHint),
            nameof(IsMarkedComplete), nameof(IsMarkedForReview), nameof(IsFeedbackFlagged),
            nameof(HasResult), nameof(ResultText), nameof(IsResultPass), nameof(IsResultFail),
            nameof(IsResultError), nameof(ResultDetails),
        })
            OnPropertyChanged(name);
    }

    private void RefreshClock()
    {
        OnPropertyChanged(nameof(TimerText));
        OnPropertyChanged(nameof(TimerLabel));
        OnPropertyChanged(nameof(IsTimeLow));
    }

    protected override void OnLanguageChanged()
    {
        // Summary rows hold already-translated strings, so they have to be rebuilt rather than
        // just re-notified.
        RefreshAll();
        if (IsSummaryVisible)
            BuildSummary();
    }

    /// <summary>
    /// Task text follows the session's language option, not the interface language. It falls back
    /// to the first stored translation, or null when there are none.
    /// </summary>
    private string? Text(LocalizedText text) =>
        text.Get(Session.Options.Language) ?? text.Values.Values.FirstOrDefault();

    /// <summary>
    /// Hours come from TotalHours, so they do not wrap at a day, and minutes and seconds come from
    /// the format. For example, 90 minutes gives "01:30:00" and 26 hours 5 seconds gives
    /// "26:00:05".
    /// </summary>
    private static string Format(TimeSpan time) =>
        ((int)time.TotalHours).ToString("00", CultureInfo.InvariantCulture)
        + time.ToString(@"\:mm\:ss", CultureInfo.InvariantCulture);
}
