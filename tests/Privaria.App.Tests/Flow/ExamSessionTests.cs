/*
 * Drives ExamSession end to end against FlowExam's two-project Word paper. Fake Office sessions
 * stand in for the editor, and edits are made by rewriting the work file on disk. Each test builds
 * its own session through FlowExam.Session and calls StartAsync first. It then exercises grading,
 * restart and reopen, submission and finishing, the time limit, save failures and refused calls.
 * Practice mode grades on demand, while Exam mode refuses direct grading. After finishing, a
 * regrade still works and replaces the matching entry in the stored outcome.
 */
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Office.Windows;

namespace Privaria.App.Tests.Flow;

public sealed class ExamSessionTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test and disposes it afterwards, so every test
    /// gets its own temp paper and no test sees another's work or session folders.
    /// </summary>
    private readonly FlowExam _exam = new();

    public void Dispose() => _exam.Dispose();

    private static TaskRef Ref(string project, string task) => new(project, task);

    [Fact]
    public async Task Practice_grades_the_edited_work_file_per_task_and_per_project_and_regrades()
    {
        using var session = _exam.Session(AttemptMode.Practice);
        await session.StartAsync();
        // StartAsync prepares the first project's work copy under WorkRoot/<projectId>/ and opens
        // that copy in the single fake Office session. The package start file itself is not
        // opened.
        var work = Path.Combine(_exam.WorkRoot, "p1", "p1.docx");
        Assert.Equal(work, _exam.Offices.Single().DocumentPath);

        // The start file has no core title, so the property check fails and its message names the
        // property.
        var before = await session.GradeTaskAsync("t1");
        Assert.Equal(GradeStatus.Fail, before.Status);
        Assert.Contains("title", before.Checks.Single().Message);

        FlowExam.Edit(work, title: "A");
        Assert.Equal(GradeStatus.Pass, (await session.GradeTaskAsync("t1")).Status);

        // Project grading covers the current project's tasks in order. t1 now passes, but t2
        // (subject B) still fails because the edit wrote only a title.
        var project = await session.GradeProjectAsync();
        Assert.Equal([GradeStatus.Pass, GradeStatus.Fail], project.Tasks.Select(t => t.Status));

        // Edit replaces the whole file, so the title is written again to keep t1 passing. The
        // regrade of t2 alone is then stored and returned by ResultOf.
        FlowExam.Edit(work, title: "A", subject: "B");
        Assert.Equal(GradeStatus.Pass, (await session.RegradeTaskAsync(Ref("p1", "t2"))).Status);
        Assert.Equal(GradeStatus.Pass, session.ResultOf(Ref("p1", "t2"))!.Status);
    }

    [Fact]
    public async Task A_project_id_of_dots_is_prepared_and_graded_inside_the_work_and_session_folders()
    {
        // Renaming p1 to '..' checks that such an id is not used as a path as it stands: the work
        // copy is expected in a folder named __ under WorkRoot.
        using var exam = new FlowExam(FlowExam.ExamJson.Replace("\"projectId\": \"p1\"", "\"projectId\": \"..\""));
        using var session = exam.Session(AttemptMode.Practice);
        await session.StartAsync();
        Assert.Equal(Path.Combine(exam.WorkRoot, "__", "p1.docx"), exam.Offices.Single().DocumentPath);
        // A file placed in the session folder before grading must still be there afterwards, so
        // grading this project does not remove the session folder's contents.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(exam.SessionDir).FullName, "kept.txt"), "");

        var result = await session.GradeProjectAsync();

        // Each check reads the unedited file and fails rather than erroring, so the work copy was
        // found at its renamed path.
        Assert.All(result.Tasks, t => Assert.Equal(GradeStatus.Fail, t.Checks.Single().Status));
        Assert.True(File.Exists(Path.Combine(exam.SessionDir, "kept.txt")));
    }

    [Fact]
    public async Task Restart_brings_the_start_file_back_and_reopen_opens_it_again()
    {
        using var session = _exam.Session(AttemptMode.Practice);
        await session.StartAsync();
        var work = Path.Combine(_exam.WorkRoot, "p1", "p1.docx");
        FlowExam.Edit(work, title: "A");
        await session.GradeTaskAsync("t1");

        // Restart copies the start file back over the work file byte for byte and drops the stored
        // results. It restarts the open Office session once instead of creating a new one.
        await session.RestartProjectAsync();
        Assert.Equal(File.ReadAllBytes(Path.Combine(_exam.PackageDir, "p1.docx")), File.ReadAllBytes(work));
        Assert.Null(session.ResultOf(Ref("p1", "t1")));
        Assert.Equal(1, _exam.Offices[0].RestartCount);

        // Reopen quits the first Office session and opens the same work path in a second one, so
        // Offices grows to two.
        await session.ReopenProjectAsync();
        Assert.Equal(2, _exam.Offices.Count);
        Assert.True(_exam.Offices[0].IsQuit);
        Assert.True(session.IsProjectOpen);
        Assert.Equal(work, _exam.Offices[1].DocumentPath);
    }

    [Fact]
    public async Task Submitting_every_project_then_finishing_builds_the_outcome_and_cleans_the_workspace()
    {
        // In Exam mode the work is graded when a project is submitted or the attempt finishes.
        using var session = _exam.Session(AttemptMode.Exam);
        await session.StartAsync();
        FlowExam.Edit(Path.Combine(_exam.WorkRoot, "p1", "p1.docx"), title: "A", subject: "B");
        // Marks set before submission are carried into the outcome.
        session.SetMarks(Ref("p1", "t2"), TaskMarks.None with { Review = true });

        // Submitting p1 moves the current index to 1 (p2) and marks index 0 as submitted.
        // Submitting the last project sets AllSubmitted rather than Finished.
        await session.SubmitProjectAsync();
        Assert.Equal(1, session.CurrentProjectIndex);
        Assert.True(session.IsSubmitted(0));
        FlowExam.Edit(Path.Combine(_exam.WorkRoot, "p2", "p2.docx"), title: "wrong");
        await session.SubmitProjectAsync();
        Assert.Equal(ExamState.AllSubmitted, session.State);

        // A second FinishAsync returns the same outcome instance. p1 t1 and t2 pass and p2 t1
        // fails with title 'wrong', giving (2, 1, 0). The score therefore equals the max points of
        // p1's tasks alone.
        var outcome = await session.FinishAsync();
        Assert.Same(outcome, await session.FinishAsync());
        Assert.Equal(ExamState.Finished, session.State);
        Assert.Equal((2, 1, 0), (outcome.PassedCount, outcome.FailedCount, outcome.ErrorCount));
        Assert.Equal(outcome.Tasks.Where(t => t.Project.ProjectId == "p1").Sum(t => t.Result.MaxPoints), outcome.Score);
        Assert.True(outcome.Tasks.Single(t => t.Ref == Ref("p1", "t2")).Marks.Review);
        // Finishing deletes the work folder, and marks can no longer change.
        Assert.False(Directory.Exists(_exam.WorkRoot));
        Assert.Throws<InvalidOperationException>(() => session.SetMarks(Ref("p1", "t1"), TaskMarks.None));

        // Review: the work folder is gone, the graded copy and a fresh output folder remain.
        var again = await session.RegradeTaskAsync(Ref("p2", "t1"));
        // The regraded result replaces the outcome's entry, so the very same instance is found in
        // session.Outcome.
        Assert.Equal(GradeStatus.Fail, again.Status);
        Assert.Same(again, session.Outcome!.Tasks.Single(t => t.Ref == Ref("p2", "t1")).Result);

        // Disposing the session after finishing removes the whole session folder.
        session.Dispose();
        Assert.False(Directory.Exists(_exam.SessionDir));
    }

    [Fact]
    public async Task The_time_limit_finishes_the_attempt_and_grades_the_unopened_project_from_its_start_file()
    {
        // A clock moved by hand, so the test decides exactly when the limit is reached.
        var time = new ManualTime();
        using var session = _exam.Session(AttemptMode.Exam, time);
        await session.StartAsync();
        // One minute short of the 30-minute duration in exam.json, the limit has not been reached.
        time.Now = TimeSpan.FromMinutes(29);
        Assert.False(await session.CheckTimeAsync());

        time.Now = TimeSpan.FromMinutes(30);
        // At exactly 30 minutes the limit is reached and the attempt finishes. The next check
        // returns false, so the expiry is reported once.
        Assert.True(await session.CheckTimeAsync());
        Assert.False(await session.CheckTimeAsync());
        var outcome = session.Outcome!;
        Assert.Equal(TimeSpan.FromMinutes(30), outcome.Duration);
        // p1 was left unedited and p2 never opened, yet all three tasks are graded: p2 from its
        // start file, which has no title. All three fail, and p2 also counts as submitted.
        Assert.All(outcome.Tasks, t => Assert.Equal(GradeStatus.Fail, t.Result.Status));
        Assert.Equal(3, outcome.Tasks.Count);
        Assert.True(session.IsSubmitted(1));
    }

    [Fact]
    public async Task A_failed_save_fails_the_graded_scope_with_its_reason()
    {
        using var session = _exam.Session(AttemptMode.Practice);
        await session.StartAsync();
        // The next save requested of Office throws, so grading cannot read freshly saved work.
        _exam.Offices[0].FailNextSave = new OfficeException("disk full");

        var result = await session.GradeProjectAsync();

        // Every task of the project fails, and its single check carries Error status with the
        // save's message.
        Assert.All(result.Tasks, t =>
        {
            Assert.Equal(GradeStatus.Fail, t.Status);
            Assert.Equal(GradeStatus.Error, t.Checks.Single().Status);
            Assert.Contains("disk full", t.Checks.Single().Message);
        });
    }

    [Fact]
    public async Task Operations_outside_their_mode_or_state_are_refused()
    {
        // The paper offers only vi and en, so a session in fr is refused when it is built.
        Assert.Throws<ArgumentException>(() => _exam.Session(AttemptMode.Exam, language: "fr"));
        using var session = _exam.Session(AttemptMode.Exam);
        // Order matters: nothing can be submitted before StartAsync, and StartAsync cannot run
        // twice.
        await Assert.ThrowsAsync<InvalidOperationException>(session.SubmitProjectAsync);
        await session.StartAsync();
        await Assert.ThrowsAsync<InvalidOperationException>(session.StartAsync);
        // In Exam mode direct grading is refused, and so is regrading before the attempt finishes.
        await Assert.ThrowsAsync<InvalidOperationException>(session.GradeProjectAsync);
        await Assert.ThrowsAsync<InvalidOperationException>(() => session.GradeTaskAsync("t1"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => session.RegradeTaskAsync(new TaskRef("p2", "t1")));
    }
}
