using System.Text.Json.Nodes;
using Privaria.App.Api;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Checks;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Live;
using Privaria.Office.Windows;
using Privaria.Office.Windows.Win32;

namespace Privaria.App.Services;

/// <summary>
/// One attempt at a <see cref="ExamPackage"/>: the project queue, the timer, the office windows
/// (one project open at a time), and the marks or grading results of every finished project.
/// 考试过程：工程队列、计时器、Office 窗口（任一时刻只打开一个工程）
/// 以及每个已完成工程的判分或操作结果。
/// </summary>
/// <remarks>
/// Every method that touches Office or the file system runs that work on a background thread;
/// the public operations are serialized by a gate.
/// 所有涉及 Office 或文件系统的方法都在后台线程上执行这些工作；公共操作通过一个门控串行执行。
/// </remarks>
public sealed class ExamSession : IDisposable
{
    private readonly Func<ExamApp, IOfficeSession> _startOffice;
    private readonly WorkspacePreparer _workspace;
    private readonly ExamGrader _grader;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Dictionary<TaskRef, TaskMarks> _marks = [];
    private readonly Dictionary<TaskRef, TaskResult> _results = [];
    private readonly bool[] _submitted;
    private readonly Dictionary<string, GradingInput> _lastInputs = [];
    private readonly HashSet<string> _unopened = [];

    private IOfficeSession? _office;
    private PreparedProject? _prepared;
    private bool _disposed;

    /// <summary>
    /// Starts a session over a validated package.
    /// 在已通过校验的试题包上开始一个会话。
    /// </summary>
    /// <param name="package">The validated package. 已通过校验的试题包。</param>
    /// <param name="packageDir">The package's directory on disk; project paths resolve against it.
    /// 试题包在磁盘上的目录；工程路径在其中解析。</param>
    /// <param name="options">The mode, language, window layout and working directories.
    /// 模式、语言、窗口布局和工作目录。</param>
    /// <param name="startOffice">Starts an Office session for the exam's app.
    /// 为考试的应用程序启动一个 Office 会话。</param>
    /// <param name="workspace">The workspace preparer, which also owns the files staged at open.
    /// 工作区准备器，同时负责在打开时暂存的文件。</param>
    /// <param name="time">The time provider. 时间提供者。</param>
    /// <param name="grader">The grader; the default one covers the built-in checks. 判分器；
    /// 默认判分器包含内置的检查。</param>
    /// <exception cref="ArgumentException">The language is not among the package's.
    /// 该语言不在试题包的语言列表中。</exception>
    public ExamSession(
        ExamPackage package, string packageDir, ExamSessionOptions options,
        Func<ExamApp, IOfficeSession> startOffice, WorkspacePreparer workspace,
        TimeProvider? time = null, ExamGrader? grader = null)
    {
        ArgumentNullException.ThrowIfNull(package);
        // A language outside the package would leave no starting files to prepare, so it is
        // rejected before any state is built.
        if (!package.Languages.Contains(options.Language))
        {
            throw new ArgumentException(
                $"exam '{package.ExamId}' has no language '{options.Language}'", nameof(options));
        }
        Package = package;
        PackageDir = packageDir;
        Options = options;
        Layout = options.Layout;
        _startOffice = startOffice;
        _workspace = workspace;
        _grader = grader ?? ExamGrader.Default;
        _submitted = new bool[package.Projects.Count];
        // Exam mode always uses the exam duration; practice uses its own duration when the package
        // sets one and otherwise has no limit, e.g. a null practice duration means the timer never
        // expires.
        TimeSpan? limit = options.Mode == AttemptMode.Exam
            ? TimeSpan.FromMinutes(package.DurationMinutes)
            : package.PracticeDurationMinutes is { } practiceMinutes
                ? TimeSpan.FromMinutes(practiceMinutes)
                : null;
        Timer = new ExamTimer(time ?? TimeProvider.System, limit);
    }

    /// <summary>The package being attempted. 正在考试的试题包。</summary>
    public ExamPackage Package { get; }

    /// <summary>The directory the package was loaded from. 试题包加载时所在的目录。</summary>
    public string PackageDir { get; }

    /// <summary>The options the session started with. 会话开始时的选项。</summary>
    public ExamSessionOptions Options { get; }

    /// <summary>The countdown clock. 倒计时计时器。</summary>
    public ExamTimer Timer { get; }

    /// <summary>Where the session is in its life cycle. 会话在其生命周期中的状态。</summary>
    public ExamState State { get; private set; }

    /// <summary>
    /// Whether this is a practice attempt – grading and per-task refreshing are then available.
    /// 是否是练习——然后可以进行判分和按任务刷新结果。
    /// </summary>
    public bool IsPractice => Options.Mode == AttemptMode.Practice;

    /// <summary>The index (0-based, in package order) of the project that is or was open last.
    /// 当前（或最后一个）打开的工程的索引（从 0 开始，按试题包中的顺序）。</summary>
    public int CurrentProjectIndex { get; private set; }

    /// <summary>The project that is or was open last. 当前（或最后一个）打开的工程。</summary>
    public ExamProject CurrentProject => Package.Projects[CurrentProjectIndex];

    /// <summary>Whether a project is open right now while the attempt is in progress.
    /// 考试进行中当前是否有工程已打开。</summary>
    public bool IsProjectOpen => _office is not null && State == ExamState.InProgress;

    /// <summary>
    /// The window layout used for the open and every re-arrangement.
    /// 用于打开和每次重新排列窗口的布局。
    /// </summary>
    public LayoutOptions Layout { get; private set; }

    /// <summary>
    /// The consolidated outcome – set by <see cref="FinishAsync"/>.
    /// 结果汇总——由 <see cref="FinishAsync"/> 设置。
    /// </summary>
    public ExamOutcome? Outcome { get; private set; }

    /// <summary>The layout the office layer applied last. 办公软件层最近一次应用的布局。</summary>
    public LayoutResult? LastLayout { get; private set; }

    /// <summary>
    /// Raised (on a background thread) every time the project's windows have been arranged.
    /// 每次工程的窗口已被排列时（在后台线程上）引发。
    /// </summary>
    public event EventHandler<LayoutResult>? LayoutApplied;

    /// <summary>
    /// Whether the project at <paramref name="projectIndex"/> has been submitted.
    /// 索引为 <paramref name="projectIndex"/> 的工程是否已被提交。
    /// </summary>
    public bool IsSubmitted(int projectIndex) => _submitted[projectIndex];

    /// <summary>
    /// The candidate's manual marks for a task (categories not recorded count as not achieved).
    /// 考生对某个任务的手工评分（未记录的分类视为未达成）。
    /// </summary>
    public TaskMarks MarksOf(TaskRef task)
    {
        lock (_marks) return _marks.GetValueOrDefault(task) ?? TaskMarks.None;
    }

    /// <summary>
    /// Records the candidate's manual marks for a task. Rejected once the attempt is finished.
    /// 记录考生对某个任务的手工评分。考试完成后会被拒绝。
    /// </summary>
    public void SetMarks(TaskRef task, TaskMarks marks)
    {
        // The UI thread sets marks while a time-out finish may be reading them on a background
        // thread to build the outcome.
        lock (_marks)
        {
            ThrowIfFinished();
            _marks[task] = marks;
        }
    }

    /// <summary>
    /// The latest grading result of a task, or <see langword="null"/> if none was recorded.
    /// A per-task refresh replaces the stored result with a single-task one.
    /// 某个任务的最近一次判分结果，如果没有记录则为 <see langword="null"/>。按任务刷新会用
    /// 单任务的结果替换已保存的结果。
    /// </summary>
    public TaskResult? ResultOf(TaskRef task) => _results.GetValueOrDefault(task);

    /// <summary>
    /// Start of the attempt: opens the first project and arms the countdown. Call this once,
    /// right after the exam window exists, so the office windows are placed inside the area the
    /// window is drawn in.
    /// 考试的开始：打开第一个工程并启动倒计时。在考试窗口已经存在之后调用一次，这样办公软件窗口
    /// 会被放置在窗口绘制区域内。
    /// </summary>
    public Task StartAsync() => Locked(async () =>
    {
        if (State != ExamState.NotStarted)
        {
            throw new InvalidOperationException("the attempt has already started");
        }
        // The project is opened before the timer starts, so time spent launching Office is not
        // charged to the candidate.
        await Task.Run(() => OpenProject(0)).ConfigureAwait(false);
        Timer.Start();
        State = ExamState.InProgress;
    });

    /// <summary>
    /// Reopens the current project (re-applies the window layout).
    /// 重新打开当前工程（重新应用窗口布局）。
    /// </summary>
    public Task ReopenProjectAsync() => Locked(async () =>
    {
        RequireState(ExamState.InProgress);
        await Task.Run(() => OpenProject(CurrentProjectIndex)).ConfigureAwait(false);
    });

    /// <summary>
    /// Submits the open project: grades it, closes the office windows and opens the next project
    /// not yet submitted; once every project is submitted the state becomes
    /// <see cref="ExamState.AllSubmitted"/>.
    /// 提交当前打开的工程：对其判分，关闭 Office 窗口并打开下一个尚未提交的工程；所有工程都提交后，
    /// 状态变为 <see cref="ExamState.AllSubmitted"/>。
    /// </summary>
    public Task SubmitProjectAsync() => Locked(async () =>
    {
        RequireState(ExamState.InProgress);
        await Task.Run(() =>
        {
            // Grading must happen while Office is still open, because it saves through the open
            // application; closing first would leave nothing to save.
            GradeOpenProject(null);
            CloseOffice();
            _submitted[CurrentProjectIndex] = true;
        }).ConfigureAwait(false);
        // The next project is the first unsubmitted one in package order, not the one after the
        // current index, so a skipped project earlier in the list is picked up again.
        var next = Array.FindIndex(_submitted, s => !s);
        if (next < 0)
        {
            State = ExamState.AllSubmitted;
            return;
        }
        CurrentProjectIndex = next;
        await Task.Run(() => OpenProject(next)).ConfigureAwait(false);
    });

    /// <summary>
    /// Grades the project that is open now (practice only) on a background thread; a save that
    /// fails yields a failed result for every task.
    /// 在后台线程上对当前打开的工程判分（仅限练习模式）；保存失败时每个任务都得到失败结果。
    /// </summary>
    public Task<ProjectResult> GradeProjectAsync() => Locked(() =>
    {
        RequirePractice();
        RequireState(ExamState.InProgress);
        return Task.Run(() => GradeOpenProject(null));
    });

    /// <summary>
    /// Grades a single task of the project that is open now → its new standing.
    /// 对当前打开的工程中的单个任务判分 → 其新的结果状态。
    /// </summary>
    /// <exception cref="ArgumentException">
    /// The task does not belong to that project. 该任务不属于那个工程。
    /// </exception>
    public Task<TaskResult> GradeTaskAsync(string taskId) => Locked(() =>
    {
        RequirePractice();
        RequireState(ExamState.InProgress);
        return Task.Run(() => GradeOpenProject(taskId).Tasks.Single());
    });

    /// <summary>
    /// Grades a single task again → its new standing (used by the per-task "Refresh" after the
    /// candidate has fixed the file). Works after the attempt as well (review); the task's
    /// project must have been graded in this run (the result is then replaced by the single-task
    /// result). If the project is the one open right now, it is saved and graded; otherwise the
    /// grading runs again over the copy of the previous grading.
    /// 对单个任务重新判分 → 其新的结果状态（在考生修复文件后，用于按任务"Refresh"按钮）。
    /// 考试完成后也可使用（用于回顾）；该任务所属的工程必须已在本次运行中判分（然后单任务的结果会替换
    /// 之前的结果）。如果该工程是当前打开的那个工程，则保存并判分；否则会基于上一次判分的副本重新运行
    /// 判分。
    /// </summary>
    /// <exception cref="ArgumentException">The task does not belong to that project.
    /// 该任务不属于那个工程。</exception>
    /// <exception cref="InvalidOperationException">The project has not been graded yet.
    /// 该工程尚未被判分。</exception>
    public Task<TaskResult> RegradeTaskAsync(TaskRef task) => Locked(() =>
        Task.Run(() =>
        {
            var index = ProjectIndex(task.ProjectId);
            TaskResult result;
            // Only a project that is open right now can be saved and graded live; any other
            // project, or any project after the attempt, is regraded from the copy kept by its
            // last grading.
            if (State == ExamState.InProgress && index == CurrentProjectIndex && _office is not null)
            {
                result = GradeOpenProject(task.TaskId).Tasks.Single();
            }
            else
            {
                var input = _lastInputs.GetValueOrDefault(task.ProjectId)
                    ?? throw new InvalidOperationException(
                        $"project '{task.ProjectId}' has not been graded yet");
                var graded = Grade(task.ProjectId, task.TaskId, input);
                // A project graded from its untouched starting files keeps its live-check failures
                // reported as "not opened" on every refresh, not only on the first grading.
                result = (_unopened.Contains(task.ProjectId)
                    ? NotDone(Package.Projects[index], graded)
                    : graded).Tasks.Single();
                // Recorded here only for this branch; the open-project branch records through
                // GradeOpenProject.
                _results[task] = result;
            }
            // After the attempt the outcome is updated too, so a review refresh shows up in the
            // consolidated result.
            if (Outcome is not null)
            {
                Outcome = Outcome.WithResult(task, result);
            }
            return result;
        }));

    /// <summary>
    /// Starts the current project again from its unmodified starting files, discarding the
    /// grading results recorded for its tasks.
    /// 从当前工程未经修改的初始文件重新开始，丢弃其任务已记录的判分结果。
    /// </summary>
    public Task RestartProjectAsync() => Locked(() =>
    {
        RequireState(ExamState.InProgress);
        return Task.Run(() =>
        {
            // _prepared stays set after Office closes, so this only throws if no project was ever
            // prepared.
            var prepared = _prepared
                ?? throw new InvalidOperationException("the project is not open");
            if (_office is null)
            {
                // Not open right now – the project opens afresh instead.
                OpenProject(CurrentProjectIndex);
                return;
            }
            // Only the first starting file is reopened in the application; the rest are restored
            // on disk by the next line.
            _office.Restart(prepared.StartFiles[0], prepared.Resources);
            // Restores the staged files after Office has taken the first one, so the application
            // does not hold a file that is being overwritten.
            WorkspacePreparer.RestoreFiles(prepared, fromIndex: 1);
            // Old results are dropped so the restarted project shows no standing until it is
            // graded again.
            foreach (var task in CurrentProject.Tasks)
            {
                _results.Remove(new TaskRef(CurrentProject.ProjectId, task.TaskId));
            }
            PlaceWindows();
        });
    });

    /// <summary>
    /// Re-arranges the project's windows with a (new) layout.
    /// 用（新的）布局重新排列工程的窗口。
    /// </summary>
    public Task ApplyLayoutAsync(LayoutOptions? options = null) => Locked(() =>
    {
        if (options is not null)
        {
            Layout = options;
        }
        if (_office is not null && State == ExamState.InProgress)
        {
            return Task.Run(PlaceWindows);
        }
        return Task.CompletedTask;
    });

    /// <summary>
    /// Ends the attempt: grades the open project if it was not submitted, closes the office
    /// windows, grades every project left unopened from its starting files, settles the clock
    /// (<see cref="ExamState.Finished"/>) and builds the consolidated outcome. Calling it again
    /// returns the same outcome.
    /// 结束考试：若当前打开的工程未提交则对其判分，关闭 Office 窗口，基于初始文件对所有未打开的工程判分，
    /// 停止计时器（<see cref="ExamState.Finished"/>）并生成结果汇总。再次调用会返回同一个结果。
    /// </summary>
    public Task<ExamOutcome> FinishAsync() => Locked(FinishCoreAsync);

    /// <summary>
    /// Called by the exam window's timer: when the limit is reached, performs the automatic
    /// submission (same course as <see cref="FinishAsync"/>) and returns <see langword="true"/>.
    /// 由考试窗口的计时器调用：当达到时限时，执行自动提交（与 <see cref="FinishAsync"/> 相同的处理）并返回
    /// <see langword="true"/>。
    /// </summary>
    public async Task<bool> CheckTimeAsync()
    {
        // Cheap checks first, then a zero-timeout try on the gate: a timer tick never waits behind
        // a running operation, it simply tries again on a later tick.
        if (!Timer.IsExpired ||
            State is ExamState.NotStarted or ExamState.Finished ||
            !await _gate.WaitAsync(0).ConfigureAwait(false))
        {
            return false; // not due, already settled, or another operation is in progress
        }
        try
        {
            // State is read again under the gate because a FinishAsync may have completed between
            // the unlocked check and taking the gate; without this the outcome would be built
            // twice.
            if (State is ExamState.NotStarted or ExamState.Finished)
            {
                return false;
            }
            await FinishCoreAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<ExamOutcome> FinishCoreAsync()
    {
        // A second call returns the stored outcome before the state check, which would otherwise
        // throw once the state is Finished.
        if (Outcome is not null)
        {
            return Outcome;
        }
        RequireState(ExamState.InProgress, ExamState.AllSubmitted);

        await Task.Run(() =>
        {
            // Timeout finishes the attempt while a project is open – it gets graded as it stands.
            if (State == ExamState.InProgress && !_submitted[CurrentProjectIndex] && _office is not null)
            {
                GradeOpenProject(null);
                _submitted[CurrentProjectIndex] = true;
            }
            // Office must be closed before the unopened projects are graded and before the
            // workspace is cleaned up, since the staged files may still be held open by the
            // application.
            CloseOffice();
            // Every project never submitted is graded from its starting files, so the outcome
            // below has a result for every task; the lookup of _results[task] would throw for any
            // task left ungraded.
            for (int i = 0; i < _submitted.Length; i++)
            {
                if (!_submitted[i])
                {
                    GradeUnopenedProject(Package.Projects[i]);
                    _submitted[i] = true;
                }
            }
            // Cleanup runs after all grading because grading of opened projects writes into the
            // prepared work directories.
            _workspace.CleanUp();
            KeepInputsForReview();
        }).ConfigureAwait(false);

        Timer.Stop();
        State = ExamState.Finished;
        // Derived from the timer rather than the wall clock, so a start at 09:00 with 50 minutes
        // elapsed reports 09:50 even if the timer was paused or a fake time provider is used.
        var finishedAt = Timer.StartedAt + Timer.Elapsed;
        Outcome = new ExamOutcome(
            Package, Options.Mode, Options.Language,
            Timer.StartedAt, finishedAt, Timer.Elapsed,
            Package.Projects.SelectMany((p, pi) => p.Tasks.Select((t, ti) =>
            {
                var task = new TaskRef(p.ProjectId, t.TaskId);
                // Project and task numbers in the outcome are 1-based positions in package order,
                // e.g. the second task of the first project is 1/2.
                return new TaskOutcome(pi + 1, p, ti + 1, t, _results[task], MarksOf(task));
            })).ToList());
        return Outcome;
    }

    /// <summary>
    /// The kept grading copies of the opened projects still point their output and resources at
    /// the work folders the cleanup has just removed; a review refresh uses the session's own
    /// output folder and the package's resource files instead.
    /// </summary>
    private void KeepInputsForReview()
    {
        foreach (var project in Package.Projects)
        {
            if (_unopened.Contains(project.ProjectId) ||
                !_lastInputs.TryGetValue(project.ProjectId, out var input))
            {
                continue;
            }
            var output = Path.Combine(Options.SessionDir, "review-output", WorkspacePreparer.SafeFolderName(project.ProjectId));
            Directory.CreateDirectory(output);
            _lastInputs[project.ProjectId] = input with
            {
                OutputDir = output,
                Resources = project.Resources.Select(r => PackageLayout.FullPath(PackageDir, r.Path)).ToList(),
            };
        }
    }

    private void OpenProject(int index)
    {
        // Closing first keeps the rule of one project open at a time, including when the same
        // project is reopened.
        CloseOffice();
        var project = Package.Projects[index];
        _prepared = _workspace.Prepare(PackageDir, project, Options.Language);
        var office = _startOffice(Package.App);
        // If opening the document fails, the just-started application is quit so no orphaned
        // Office process is left, and the exception still reaches the caller; _office stays null.
        try
        {
            office.Open(_prepared.WorkFiles[0]);
        }
        catch
        {
            QuitQuietly(office);
            throw;
        }
        _office = office;
        PlaceWindows();
    }

    private void PlaceWindows()
    {
        if (_office is null)
        {
            return;
        }
        try
        {
            // Layout failures are only logged: a misplaced window must not stop the attempt or the
            // open that triggered it.
            LastLayout = _office.ApplyLayout(Layout, true);
            LayoutApplied?.Invoke(this, LastLayout);
        }
        catch (OfficeException ex)
        {
            AppLog.Write($"layout failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves the open document over the working copy, collects the live snapshot when a grading
    /// needs it, and grades the copies.
    /// 将打开的文档保存到工作副本上，在判分需要时收集实时快照，并对副本进行判分。
    /// </summary>
    private ProjectResult GradeOpenProject(string? taskId)
    {
        var office = _office ?? throw new InvalidOperationException("the project is not open");
        // _prepared is always set before _office, so a non-null office implies a prepared project.
        var prepared = _prepared!;
        var project = CurrentProject;
        GradingInput input;
        try
        {
            var saved = office.Save();
            // The live snapshot is taken only after a successful save and only if some check in
            // scope needs it, because capturing it costs an extra round trip to Office and may
            // fail on its own.
            var live = saved && NeedsLive(project, taskId) ? TryCaptureLive(office) : null;
            // An empty list of saved paths falls back to the prepared work file for the main
            // document.
            var savedPaths = saved ? office.GetSavedPaths() : [];
            input = CopyForGrading(prepared, savedPaths.Count > 0 ? savedPaths[0] : null, live);
        }
        catch (Exception ex) when (
            ex is OfficeException or IOException or UnauthorizedAccessException)
        {
            AppLog.Write($"saving {project.ProjectId} for grading failed: {ex.Message}");
            // A save failure becomes a failed result for the whole scope and is still recorded;
            // _lastInputs is left at the previous copy, so a later refresh of another project is
            // unaffected.
            return Record(ErrorResult(project, taskId, Loc.F("SaveFailedCheckMessage", ex.Message)));
        }
        _lastInputs[project.ProjectId] = input;
        return Record(Grade(project.ProjectId, taskId, input));
    }

    /// <summary>
    /// Grades the starting files of a project that was never opened.
    /// 对从未打开的工程的初始文件进行判分。
    /// </summary>
    private void GradeUnopenedProject(ExamProject project)
    {
        // Unopened projects are graded in place from the package files, so grading must never
        // write into them; output goes to a separate session directory instead.
        var files = project.StartFilesFor(Options.Language)
            .Select(f => PackageLayout.FullPath(PackageDir, f)).ToList();
        var output = Path.Combine(Options.SessionDir, "unopened-output");
        Directory.CreateDirectory(output);
        var input = new GradingInput
        {
            WorkFiles = files,
            StartFiles = files,
            OutputDir = output,
            Resources = project.Resources.Select(r => PackageLayout.FullPath(PackageDir, r.Path)).ToList(),
        };
        _lastInputs[project.ProjectId] = input;
        // Marks the project so later refreshes keep rewriting its live-check failures.
        _unopened.Add(project.ProjectId);
        Record(NotDone(project, Grade(project.ProjectId, null, input)));
    }

    /// <summary>
    /// Failed checks that need the live application state report that the project was not
    /// opened.
    /// 需要应用程序实时状态且失败的检查会报告该工程未被打开。
    /// </summary>
    private ProjectResult NotDone(ExamProject project, ProjectResult result)
    {
        return result with
        {
            Tasks = result.Tasks.Select(t =>
            {
                var spec = project.Tasks.FirstOrDefault(s => s.TaskId == t.TaskId);
                return spec is null ? t : NotDone(spec, t);
            }).ToList(),
        };
    }

    private TaskResult NotDone(ExamTask task, TaskResult result)
    {
        // The rewrite relies on checks matching the spec one to one by position; if the counts or
        // types differ the result is returned unchanged rather than pairing the wrong checks.
        if (result.Checks.Count != task.Checks.Count ||
            result.Checks.Where((c, i) => c.Type != task.Checks[i].Type).Any())
        {
            return result;
        }
        var checks = result.Checks.Select((check, i) =>
            check.Status == GradeStatus.Fail && NeedsLive(task.Checks[i])
                ? CheckResult.Fail(Loc.T("ProjectNotOpenedCheckMessage")) with { Type = check.Type }
                : check)
            .ToList();
        // The task status is recombined because replacing check messages must leave the status
        // consistent with its checks.
        return result with { Status = TaskResult.Combine(checks.Select(c => c.Status)), Checks = checks };
    }

    /// <summary>
    /// Copies the saved working files to a grading directory of the project's own – grading works
    /// on a stable, closed copy, so that editing between grading runs never changes an earlier
    /// result. The directory is emptied before each grading of the project.
    /// 将已保存的工作文件复制到该工程独立的判分目录中——判分在稳定的、已关闭的副本上进行，这样判分运行
    /// 之间的编辑永远不会改变先前的结果。每次对该工程判分前都会清空该目录。
    /// </summary>
    private GradingInput CopyForGrading(
        PreparedProject prepared, string? savedMainPath, LiveSnapshot? live)
    {
        var dir = Path.Combine(Options.SessionDir, "graded", WorkspacePreparer.SafeFolderName(prepared.ProjectId));
        // Emptying the directory first prevents copies from an earlier grading with more files, or
        // different names, from being graded again.
        WorkspacePreparer.TryDeleteDirectory(dir);
        Directory.CreateDirectory(dir);
        List<string> copies = [];
        for (int i = 0; i < prepared.WorkFiles.Count; i++)
        {
            // Only the main document, index 0, can have been saved under a different path by the
            // application; the other work files are copied as staged.
            string source = i == 0 && savedMainPath is not null ? savedMainPath : prepared.WorkFiles[i];
            // The index prefix keeps copies distinct when two work files share a file name, e.g.
            // 0-a.docx and 1-a.docx.
            string copy = Path.Combine(dir, $"{i}-{Path.GetFileName(source)}");
            OpenFileCopy.Copy(source, copy);
            copies.Add(copy);
        }
        return new GradingInput
        {
            WorkFiles = copies,
            StartFiles = prepared.StartFiles,
            OutputDir = prepared.WorkDir,
            Resources = prepared.Resources.Select(r => r.Destination).ToList(),
            LiveSnapshot = live,
        };
    }

    private ProjectResult Grade(string projectId, string? taskId, GradingInput input)
    {
        try
        {
            return taskId is null
                ? _grader.GradeProject(Package, projectId, input)
                : new ProjectResult(projectId, new[] { _grader.GradeTask(Package, projectId, taskId, input) });
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException)
        {
            // Corrupt metadata or an I/O problem → the affected scope fails, never the session.
            AppLog.Write($"grading {projectId} failed: {ex}");
            // ProjectIndex throws for an unknown id, so an unknown project still escapes as
            // ArgumentException from here.
            return ErrorResult(Package.Projects[ProjectIndex(projectId)], taskId,
                Loc.F("GradingFailedCheckMessage", ex.Message));
        }
    }

    /// <summary>
    /// A failed result for a whole project (or one of its tasks) carrying the task's share of
    /// the package's score allocation.
    /// 为整个工程（或其中一个任务）生成失败结果，其中包含该任务在试题包评分分配中的份额。
    /// </summary>
    private ProjectResult ErrorResult(ExamProject project, string? taskId, string message)
    {
        // The score is still allocated for failed tasks, so an error counts as zero out of the
        // task's full share instead of dropping the task from the total.
        ScoreAllocation allocation = ScoreAllocator.Allocate(Package);
        // A task outside the project is the caller's error, as GradeTaskAsync documents.
        if (taskId is not null && project.Tasks.All(t => t.TaskId != taskId))
            throw new ArgumentException($"task '{taskId}' is not in project '{project.ProjectId}'", nameof(taskId));
        return new ProjectResult(
            project.ProjectId,
            project.Tasks
                .Where(t => taskId is null || t.TaskId == taskId)
                .Select(t => new TaskResult(
                    t.TaskId, GradeStatus.Fail, [CheckResult.Error(message)],
                    allocation.Scores.GetValueOrDefault(new TaskRef(project.ProjectId, t.TaskId))))
                .ToList());
    }

    /// <summary>
    /// Stores every task result of a grading run for later per-task refreshes.
    /// 保存判分运行产生的每个任务结果，以便之后的按任务刷新。
    /// </summary>
    private ProjectResult Record(ProjectResult result)
    {
        foreach (var task in result.Tasks)
        {
            _results[new TaskRef(result.ProjectId, task.TaskId)] = task;
        }
        return result;
    }

    private bool NeedsLive(ExamProject project, string? taskId)
    {
        return project.Tasks
            .Where(t => taskId is null || t.TaskId == taskId)
            .SelectMany(t => t.Checks)
            .Any(NeedsLive);
    }

    private bool NeedsLive(CheckSpec check)
    {
        // A check type the registry does not know is treated as not needing live state; its
        // failure is reported during grading.
        if (!_grader.Registry.TryGet(Package.App, check.Type, out var descriptor))
        {
            return false;
        }
        // The parameters are cloned because "file" is removed only for the probe; the check spec
        // used by the grading must keep it.
        var probe = (JsonObject)check.Parameters.DeepClone();
        probe.Remove("file");
        try
        {
            return descriptor.NeedsLive(probe);
        }
        catch (CheckParameterException)
        {
            return false; // invalid parameters fail inside the grading, never here
        }
    }

    private static LiveSnapshot? TryCaptureLive(IOfficeSession office)
    {
        try
        {
            return office.CaptureLiveSnapshot();
        }
        catch (OfficeException ex)
        {
            AppLog.Write($"live snapshot failed: {ex.Message}");
            return null;
        }
    }

    private void CloseOffice()
    {
        // The field is cleared before quitting, so even if quitting throws, the session no longer
        // considers a project open.
        var office = _office;
        _office = null;
        if (office is not null)
        {
            QuitQuietly(office);
        }
    }

    private static void QuitQuietly(IOfficeSession office)
    {
        try
        {
            office.Quit();
        }
        catch (Exception ex) when (ex is OfficeException or InvalidOperationException)
        {
            AppLog.Write($"quitting Office failed: {ex.Message}");
        }
        finally
        {
            // Dispose runs even when Quit fails, releasing the handle to the application either
            // way.
            office.Dispose();
        }
    }

    private int ProjectIndex(string projectId)
    {
        // Throws on unknown ids, so refreshing a task of a project not in the package gives
        // ArgumentException.
        var index = Package.Projects.ToList().FindIndex(p => p.ProjectId == projectId);
        if (index < 0)
        {
            throw new ArgumentException($"unknown project '{projectId}'", nameof(projectId));
        }
        return index;
    }

    private void RequirePractice()
    {
        if (!IsPractice)
        {
            throw new InvalidOperationException("grading during the attempt is only available in practice mode");
        }
    }

    private void RequireState(params ExamState[] states)
    {
        if (!states.Contains(State))
        {
            throw new InvalidOperationException($"not allowed while the attempt is {State}");
        }
    }

    private void ThrowIfFinished()
    {
        if (State == ExamState.Finished)
        {
            throw new InvalidOperationException("the attempt is finished");
        }
    }

    // Every public operation takes the gate so background work and the exam page's timer check
    // do not interleave.
    private async Task Locked(Func<Task> action)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            await action().ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<T> Locked<T>(Func<Task<T>> action)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            return await action().ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Force-ends and releases everything: quits the open Office application, removes the staged
    /// files and grading copies. Idempotent.
    /// 强制结束并释放所有内容：退出已打开的 Office 应用程序，删除已暂存的文件和判分副本。
    /// 可重复调用。
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        // Give any in-flight background operation a chance to finish before the office closes.
        var gateHeld = _gate.Wait(TimeSpan.FromSeconds(30));
        CloseOffice();
        // The gate is released only if it was actually taken, otherwise the semaphore count would
        // exceed its maximum and throw.
        if (gateHeld)
        {
            _gate.Release();
        }
        _workspace.CleanUp();
        // The session directory holds the grading copies and unopened output, so it is removed
        // after the workspace cleanup.
        WorkspacePreparer.TryDeleteDirectory(Options.SessionDir);
    }
}
