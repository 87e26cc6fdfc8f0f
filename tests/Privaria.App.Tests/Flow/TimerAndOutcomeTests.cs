/*
 * Tests ExamTimer against a hand-set clock, and ExamOutcome's scoring, skill breakdown, regrade
 * and conversion to a submission. Outcome builds an outcome over FlowExam's three tasks in package
 * order (p1 t1, p1 t2, p2 t1), giving each the status and max points passed in. The worked numbers
 * in the tests follow from that order and from the paper's pass score of 500.
 */
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.App.Tests.Flow;

public sealed class TimerAndOutcomeTests
{
    /// <summary>
    /// Cases are (limit, elapsed, remaining, expired). A 30-minute limit with 45 elapsed leaves
    /// zero, not minus 15. Exactly 30 minutes counts as expired. No limit gives no remaining time
    /// and never expires.
    /// </summary>
    [Theory]
    [InlineData(30, 0, 30, false)]
    [InlineData(30, 29, 1, false)]
    [InlineData(30, 30, 0, true)]
    [InlineData(30, 45, 0, true)]
    [InlineData(null, 45, null, false)]
    public void Remaining_time_never_goes_below_zero_and_expiry_is_inclusive(
        int? limit, int elapsed, int? remaining, bool expired)
    {
        var time = new ManualTime();
        var timer = new ExamTimer(time, limit is { } l ? TimeSpan.FromMinutes(l) : null);
        timer.Start();
        time.Now = TimeSpan.FromMinutes(elapsed);

        Assert.Equal(remaining is { } r ? TimeSpan.FromMinutes(r) : null, timer.Remaining);
        Assert.Equal(expired, timer.IsExpired);
    }

    [Fact]
    public void A_stopped_timer_stays_still_and_cannot_start_again()
    {
        var time = new ManualTime();
        var timer = new ExamTimer(time, TimeSpan.FromMinutes(10));
        // Before Start, nothing has elapsed.
        Assert.Equal(TimeSpan.Zero, timer.Elapsed);
        timer.Start();
        Assert.Throws<InvalidOperationException>(timer.Start);
        time.Now = TimeSpan.FromMinutes(4);
        // Stop freezes elapsed at 4 minutes. Moving the clock to 20, past the 10-minute limit,
        // neither adds time nor expires the timer, and a stopped timer cannot be started again.
        timer.Stop();
        time.Now = TimeSpan.FromMinutes(20);

        Assert.Equal(TimeSpan.FromMinutes(4), timer.Elapsed);
        Assert.False(timer.IsExpired);
        Assert.Throws<InvalidOperationException>(timer.Start);
    }

    private static ExamOutcome Outcome(params (GradeStatus Status, int Max)[] grades)
    {
        using var exam = new FlowExam();
        var package = exam.Package;
        // grades[i] pairs with the i-th task in package order, and i + 1 becomes its order number.
        var tasks = package.AllTasks().Select((pt, i) => new TaskOutcome(
            1, pt.Project, i + 1, pt.Task,
            new TaskResult(pt.Task.TaskId, grades[i].Status, [], grades[i].Max), TaskMarks.None)).ToList();
        // A start with a non-UTC offset and a 20-minute duration.
        var start = new DateTimeOffset(2026, 1, 1, 9, 0, 0, TimeSpan.FromHours(7));
        return new ExamOutcome(package, AttemptMode.Exam, "vi", start, start.AddMinutes(20), TimeSpan.FromMinutes(20), tasks);
    }

    [Fact]
    public void The_score_card_sums_points_per_skill_and_follows_a_regrade()
    {
        // Only passing tasks score, giving 300, which is below 500, so the attempt fails. Skill
        // props holds p1 t1 (300) and p2 t1 (400): 300 earned of 700, 1 of 2 passed. p1 t2 has no
        // skill and falls under the empty name, 0 of 300.
        var outcome = Outcome((GradeStatus.Pass, 300), (GradeStatus.Fail, 300), (GradeStatus.Error, 400));

        Assert.Equal(300, outcome.Score);
        Assert.False(outcome.Passed);
        Assert.Equal(
            [new SkillOutcome("props", 300, 700, 1, 2), new SkillOutcome("", 0, 300, 0, 1)],
            outcome.Skills);

        // Turning p2 t1's error into a pass gives 300 + 400 = 700, which meets 500. The counts
        // become 2 passed, 1 failed, 0 errors.
        var regraded = outcome.WithResult(new TaskRef("p2", "t1"), new TaskResult("t1", GradeStatus.Pass, [], 400));
        Assert.Equal(700, regraded.Score);
        Assert.True(regraded.Passed);
        Assert.Equal((2, 1, 0), (regraded.PassedCount, regraded.FailedCount, regraded.ErrorCount));
        Assert.Equal(new SkillOutcome("props", 700, 700, 2, 2), regraded.Skills[0]);
    }

    /// <summary>
    /// Cases are (flagged, note, expected). The note is trimmed and blank becomes null. An
    /// unflagged task sends none, and 1200 characters are cut to 1000.
    /// </summary>
    public static TheoryData<bool, string?, string?> Notes => new()
    {
        { true, "  note  ", "note" },
        { true, "   ", null },
        { false, "note", null },
        { true, null, null },
        { true, new string('x', 1200), new string('x', 1000) },
    };

    [Theory]
    [MemberData(nameof(Notes))]
    public void The_submission_carries_the_feedback_note_trimmed_and_cut_only_for_flagged_tasks(
        bool flagged, string? note, string? sent)
    {
        var outcome = Outcome((GradeStatus.Pass, 300), (GradeStatus.Fail, 300), (GradeStatus.Pass, 400));
        // Only the first task gets marks, with the third value as the flag and the note as given.
        outcome = outcome with
        {
            Tasks = outcome.Tasks.Select((t, i) => i == 0 ? t with { Marks = new TaskMarks(true, false, flagged, note) } : t).ToList(),
        };

        var submission = outcome.ToSubmission(Guid.NewGuid(), 3);

        Assert.Equal(sent, submission.Tasks[0].FeedbackNote);
        // The score is 300 + 400 from the two passes. 20 minutes is sent as 1200 seconds, and the
        // start is converted to UTC.
        Assert.Equal(700, submission.Score);
        Assert.Equal(1200, submission.DurationSeconds);
        Assert.Equal(TimeSpan.Zero, submission.StartedAt.Offset);
    }
}
