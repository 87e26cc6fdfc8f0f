/*
 * Plays whole exams through the screens' view models: setup, loading with verification, the task
 * panel, grading, submitting, the result and review. FlowExam supplies the package and work files,
 * and FakeExamServer answers for the Exam Center. The constructor signs in before each test, so
 * every test starts as user u1 with a shell whose task panel goes to the AppJobsTests.Windows
 * recorder. Every test except the setup one runs inside OnUi, because the panel's clock and
 * progress reports belong to the UI dispatcher. StartAsync takes a test from setup to an open
 * panel, and ConfirmAsync answers yes to commands that ask first.
 */
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.App.ViewModels;
using Privaria.Office.Windows.Win32;

namespace Privaria.App.Tests.Flow;

/// <summary>The exam flow as the screens drive it: setup, loading, the task panel, the result, review.</summary>
public sealed class ExamFlowViewModelTests : IDisposable
{
    private readonly FlowExam _exam = new();
    private readonly FakeExamServer _server;
    private readonly AppServices _services;
    private readonly AppJobsTests.Windows _windows = new();
    private readonly MainWindowViewModel _shell;

    public ExamFlowViewModelTests()
    {
        // The server is built from the same exam fixture, so its Summary and Package describe
        // _exam.
        _server = FakeExamServer.For(_exam);
        var api = new ApiClient("http://exam.test", new MemoryTokenStore(), _server);
        // App data lives in an app folder under the exam fixture's root.
        _services = new AppServices(new AppPaths(Path.Combine(_exam.Root, "app")), api, () => new PixelRect(0, 0, 1280, 1024));
        _shell = new MainWindowViewModel(_services, _windows, new AppJobsTests.Updater(null));
        // A constructor cannot await, so the login blocks here.
        api.LoginAsync("an", "pw").GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        _shell.EndSession();
        _services.Api.Dispose();
        _exam.Dispose();
    }

    /// <summary>On the UI thread, as the program runs its screens: the panel's clock and the
    /// progress reports are the dispatcher's.</summary>
    private static Task OnUi(Func<Task> body) =>
        UiThread.Session.Dispatch(async () => { await body(); return true; }, CancellationToken.None);

    private async Task<TaskPanelViewModel> StartAsync(bool practice)
    {
        // The mode is set before Start because it decides whether the attempt is practice or exam.
        var setup = new ExamSetupViewModel(_shell, _server.Summary) { IsPracticeMode = practice };
        setup.StartCommand.Execute(null);
        var loading = Assert.IsType<LoadingViewModel>(_shell.CurrentPage);
        // Loading runs in the background. Once it is no longer busy and has no error, the panel
        // has been shown.
        await AppJobsTests.Until(() => !loading.IsBusy);
        Assert.Null(loading.ErrorMessage);
        return _windows.Panel!;
    }

    /// <summary>
    /// For example, project p1 gives WorkRoot/p1/p1.docx.
    /// </summary>
    private string WorkFile(string project) => Path.Combine(_services.Paths.WorkRoot, project, project + ".docx");

    private static async Task ConfirmAsync(TaskPanelViewModel panel, CommunityToolkit.Mvvm.Input.IRelayCommand command)
    {
        // A command that needs confirmation only shows the prompt. Yes carries out the action.
        command.Execute(null);
        Assert.True(panel.IsConfirmVisible);
        await panel.ConfirmYesCommand.ExecuteAsync(null);
    }

    [Fact]
    public void Setup_offers_the_exam_languages_and_describes_each_mode()
    {
        var setup = new ExamSetupViewModel(_shell, _server.Summary);
        // The defaults are vi and exam mode. The description uses the summary's 30 minutes and
        // pass score 500.
        Assert.Equal("vi", setup.SelectedLanguage!.Code);
        Assert.True(setup.IsExamMode);
        Assert.Equal(Loc.F("ExamModeDescription", 30, 500), setup.ModeDescription);

        setup.IsPracticeMode = true;
        Assert.False(setup.IsExamMode);
        Assert.Equal(Loc.T("PracticeModeUnlimited"), setup.ModeDescription);

        setup.BackCommand.Execute(null);
        Assert.IsType<ExamListViewModel>(_shell.CurrentPage);
    }

    [Fact]
    public Task Loading_shows_each_step_and_a_package_that_fails_verification_can_be_retried() => OnUi(async () =>
    {
            var good = _server.Package;
            // Flips the low bit of byte 10, so the package no longer matches and verification
            // fails.
            _server.Package = good.Select((b, i) => i == 10 ? (byte)(b ^ 1) : b).ToArray();
            _shell.StartLoading(_server.Summary, AttemptMode.Practice, "en");
            var loading = Assert.IsType<LoadingViewModel>(_shell.CurrentPage);
            await AppJobsTests.Until(() => !loading.IsBusy);
            Assert.Contains("does not match", loading.ErrorMessage);
            Assert.Contains(loading.Steps, s => s.State == StepState.Failed);
            Assert.Null(_windows.Panel);

            _server.Package = good;
            // Retrying with the good package runs the whole load again.
            await loading.RetryCommand.ExecuteAsync(null);

            Assert.Null(loading.ErrorMessage);
            Assert.All(loading.Steps, s => Assert.Equal(StepState.Done, s.State));
            Assert.Equal(ExamState.InProgress, _windows.Panel!.Session.State);
            // The language given to StartLoading and the user id from the login both reach the
            // session's options.
            Assert.Equal("en", _windows.Panel.Session.Options.Language);
            Assert.Equal("u1", _windows.Panel.Session.Options.UserId);
            Assert.True(File.Exists(WorkFile("p1")));
    });

    [Fact]
    public Task The_task_panel_moves_between_tasks_keeps_marks_and_feedback_and_opens_tasks_from_the_summary() => OnUi(async () =>
    {
            var panel = await StartAsync(practice: true);
            // Project 1 has two tasks. The first has a hint and no previous task.
            Assert.Equal(Loc.F("TaskXofY", 1, 2), panel.TaskLabel);
            Assert.False(panel.PreviousTaskCommand.CanExecute(null));
            Assert.True(panel.HasHint);
            panel.ToggleHintCommand.Execute(null);
            Assert.True(panel.IsHintVisible);

            panel.ToggleCompleteCommand.Execute(null);
            panel.NextTaskCommand.Execute(null);
            // Moving on hides the hint. Task 2 has no hint and is the last task of its project.
            Assert.False(panel.IsHintVisible);
            Assert.False(panel.HasHint);
            Assert.False(panel.NextTaskCommand.CanExecute(null));
            panel.ToggleReviewCommand.Execute(null);
            panel.ShowFeedbackCommand.Execute(null);
            panel.FeedbackNote = "  unclear  ";
            panel.SaveFeedbackCommand.Execute(null);
            // Task 2 is not marked complete, because that toggle was used on task 1. Its note is
            // kept trimmed.
            Assert.Equal(new TaskMarks(false, true, true, "unclear"), panel.Session.MarksOf(new("p1", "t2")));

            panel.GoToSummaryCommand.Execute(null);
            Assert.True(panel.IsSummaryVisible);
            // The summary lists the attempt's three tasks. The third, in project 2, cannot be
            // opened from here.
            Assert.Equal(3, panel.SummaryItems.Count);
            Assert.True(panel.SummaryItems[0].Complete);
            Assert.False(panel.SummaryItems[2].CanOpen);
            // Opening task 1 closes the summary and shows its complete mark again.
            panel.SummaryItems[0].OpenCommand.Execute(null);
            Assert.False(panel.IsSummaryVisible);
            Assert.True(panel.IsMarkedComplete);

            var size = panel.TaskFontSize;
            panel.IncreaseFontCommand.Execute(null);
            // A font size change is written to the preferences at once.
            Assert.Equal(size + 1, _services.Preferences.TaskFontSize);
            var label = panel.PanelPositionLabel;
            await panel.TogglePanelPositionCommand.ExecuteAsync(null);
            Assert.NotEqual(label, panel.PanelPositionLabel);
            panel.UiLanguage = LanguageOption.For("en");
            Assert.Equal("en", Localizer.Instance.Language);
            // Set back to vi so that later tests find the default language on the shared
            // localizer.
            panel.UiLanguage = LanguageOption.For("vi");
    });

    [Fact]
    public Task Practice_grading_restart_and_reopen_from_the_panel() => OnUi(async () =>
    {
            var panel = await StartAsync(practice: true);
            // The untouched work file fails on its title.
            await panel.GradeTaskCommand.ExecuteAsync(null);
            Assert.True(panel.IsResultFail);
            Assert.Contains("title", panel.ResultDetails);

            // Setting the title makes the whole project pass.
            FlowExam.Edit(WorkFile("p1"), title: "A");
            await panel.GradeProjectCommand.ExecuteAsync(null);
            Assert.True(panel.IsResultPass);
            Assert.Equal(Loc.F("ProjectGradeSummary", 1, 2, 0), panel.ProjectGradeSummary);

            await ConfirmAsync(panel, panel.RestartProjectCommand);
            Assert.False(panel.HasResult);
            // Restart puts the package's copy of p1.docx back as the work file, byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(panel.Session.PackageDir, "p1.docx")), File.ReadAllBytes(WorkFile("p1")));

            await panel.ReopenProjectCommand.ExecuteAsync(null);
            Assert.Null(panel.ErrorMessage);
            Assert.True(panel.Session.IsProjectOpen);
    });

    [Fact]
    public Task The_next_project_opens_on_its_first_task_with_the_hint_hidden() => OnUi(async () =>
    {
        var panel = await StartAsync(practice: true);
        panel.ToggleHintCommand.Execute(null);
        // Submitting project 1 moves to project 2 with the hint closed, even though it was open
        // before.
        await ConfirmAsync(panel, panel.SubmitProjectCommand);
        Assert.Equal(Loc.F("ProjectXofY", 2, 2), panel.ProjectLabel);
        Assert.False(panel.IsHintVisible);
    });

    [Fact]
    public Task Exit_after_the_main_window_closed_ends_the_attempt_without_showing_a_window() => OnUi(async () =>
    {
        // A real main window is closed before the session ends. Ending the session must not show
        // it again, and it must still remove the session folder.
        var window = new Views.MainWindow();
        var shell = new MainWindowViewModel(_services, window, new AppJobsTests.Updater(null));
        var session = _exam.Session(AttemptMode.Practice);
        await session.StartAsync();
        shell.OnExamStarted(session);
        window.ShowTaskPanel(new TaskPanelViewModel(shell, session, _server.Summary));
        window.Close();

        shell.EndSession();
        Assert.False(window.IsVisible);
        Assert.False(Directory.Exists(session.Options.SessionDir));
    });

    [Fact]
    public Task Submitting_and_finishing_shows_the_result_uploads_it_and_review_leads_back_to_the_list() => OnUi(async () =>
    {
            var panel = await StartAsync(practice: false);
            // In exam mode, title and subject are both set before project 1 is submitted.
            FlowExam.Edit(WorkFile("p1"), title: "A", subject: "B");
            await ConfirmAsync(panel, panel.SubmitProjectCommand);
            Assert.Equal(Loc.F("ProjectXofY", 2, 2), panel.ProjectLabel);
            await ConfirmAsync(panel, panel.SubmitProjectCommand);
            Assert.True(panel.IsSummaryVisible && panel.IsAllSubmitted);
            var attemptId = panel.Session.Options.AttemptId;

            await ConfirmAsync(panel, panel.FinishCommand);

            Assert.Null(_windows.Panel);
            var result = Assert.IsType<ResultViewModel>(_shell.CurrentPage);
            Assert.Equal(panel.Session.Outcome!.Score, result.Score);
            // Passed must agree with a score of at least 500.
            Assert.False(result.Passed == (result.Score < 500));
            Assert.Equal(2, result.Skills.Count);
            Assert.Equal(3, result.Tasks.Count);
            // The upload runs after the result page shows, so wait for the sent status.
            await AppJobsTests.Until(() => result.SendStatus == Loc.T("SendSent"));
            // The server received exactly this attempt and no other.
            Assert.Equal([attemptId], _server.Attempts);

            result.ReviewCommand.Execute(null);
            var review = Assert.IsType<ReviewViewModel>(_shell.CurrentPage);
            review.BackCommand.Execute(null);
            // Review returns to the same result page object.
            Assert.Same(result, _shell.CurrentPage);

            result.BackToListCommand.Execute(null);
            Assert.IsType<ExamListViewModel>(_shell.CurrentPage);
            Assert.Equal(ExamState.Finished, panel.Session.State);
            Assert.False(Directory.Exists(panel.Session.Options.SessionDir));

            // A second exam after the first.
            var second = await StartAsync(practice: true);
            // The next start gets a new attempt id.
            Assert.NotEqual(attemptId, second.Session.Options.AttemptId);
    });

    [Fact]
    public Task When_the_time_is_up_the_panel_finishes_the_attempt_and_shows_the_result() => OnUi(async () =>
    {
        // ManualTime lets the test move the session's clock by hand.
        var time = new ManualTime();
        var session = _exam.Session(AttemptMode.Exam, time);
        await session.StartAsync();
        _shell.OnExamStarted(session);
        _windows.ShowTaskPanel(new TaskPanelViewModel(_shell, session, _server.Summary));

        // 30 minutes is the exam time the setup describes. Reaching it must finish the attempt
        // without any command.
        time.Now = TimeSpan.FromMinutes(30);
        await AppJobsTests.Until(() => _shell.CurrentPage is ResultViewModel);

        Assert.Null(_windows.Panel);
        Assert.Equal(ExamState.Finished, session.State);
        Assert.Equal(TimeSpan.FromMinutes(30), ((ResultViewModel)_shell.CurrentPage!).Outcome.Duration);
    });

    [Fact]
    public Task A_regrade_on_the_result_page_updates_the_score() => OnUi(async () =>
    {
        using var session = _exam.Session(AttemptMode.Practice);
        await session.StartAsync();
        FlowExam.Edit(Path.Combine(_exam.WorkRoot, "p1", "p1.docx"), title: "A");
        await session.GradeProjectAsync();
        // The next save of the first Office instance fails, and the test expects this finish to
        // score 0.
        _exam.Offices[0].FailNextSave = new Privaria.Office.Windows.OfficeException("disk full");
        var result = new ResultViewModel(_shell, session, _server.Summary, await session.FinishAsync());
        Assert.Equal(0, result.Score);
        var changed = new List<string?>();
        result.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // The regrade must raise the score and notify ScoreText.
        await result.Tasks[0].RegradeCommand.ExecuteAsync(null);

        Assert.True(result.Score > 0);
        Assert.Contains(nameof(result.ScoreText), changed);
    });

    [Fact]
    public Task An_attempt_that_cannot_be_queued_is_not_reported_as_queued() => OnUi(async () =>
    {
        var panel = await StartAsync(practice: false);
        // Replaces the queue folder with a file of the same name, so the attempt cannot be written
        // to the queue.
        if (Directory.Exists(_services.Queue.Folder))
            Directory.Delete(_services.Queue.Folder, recursive: true);
        File.WriteAllText(_services.Queue.Folder, "");
        await ConfirmAsync(panel, panel.FinishCommand);
        var result = Assert.IsType<ResultViewModel>(_shell.CurrentPage);
        await AppJobsTests.Until(() => result.SendStatus == Loc.T("SendNotStored"));
        // Nothing reaches the server either.
        Assert.Empty(_server.Attempts);
    });

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public Task An_attempt_that_cannot_be_sent_is_queued_for_its_user_and_sent_by_the_next_list_refresh(
        bool offline, bool signedOut) => OnUi(async () =>
    {
            var panel = await StartAsync(practice: false);
            _server.Offline = offline;
            if (signedOut)
                await _services.Api.LogoutAsync();
            await ConfirmAsync(panel, panel.FinishCommand);
            var result = Assert.IsType<ResultViewModel>(_shell.CurrentPage);
            await AppJobsTests.Until(() => result.SendStatus == Loc.T("SendQueued"));
            Assert.Single(_services.Queue.Pending("u1"));
            Assert.Empty(_server.Attempts);

            // Removes the cause. Returning to the list then sends what is queued.
            _server.Offline = false;
            if (signedOut)
                await _services.Api.LoginAsync("an", "pw");
            result.BackToListCommand.Execute(null);
            var list = Assert.IsType<ExamListViewModel>(_shell.CurrentPage);
            await AppJobsTests.Until(() => list.QueueMessage == Loc.F("QueueSent", 1));
            Assert.Equal([panel.Session.Options.AttemptId], _server.Attempts);
            // The queue is empty once the server has the attempt.
            Assert.Empty(_services.Queue.Pending("u1"));
    });
}
