using Privaria.App.Api;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.App.Services;

/// <summary>
/// What the exam has to show at the end: the score card with its per-skill breakdown,
/// and the per-task outcomes it comes from.
/// </summary>
public sealed record ExamOutcome(
	ExamPackage Package,
	AttemptMode Mode,
	string Language,
	DateTimeOffset StartedAt,
	DateTimeOffset FinishedAt,
	TimeSpan Duration,
	IReadOnlyList<TaskOutcome> Tasks)
{
	/// <summary>Points earned over the whole exam.</summary>
	public int Score => Tasks.Sum(t => t.Result.Points);

	/// <summary>Points the exam can give at most.</summary>
	public int MaxScore => ExamPackage.MaxScore;

	/// <summary>The threshold from the package.</summary>
	public int PassScore => Package.PassScore;

	/// <summary>Whether the score reaches the package's threshold.</summary>
	public bool Passed => Score >= PassScore;

	/// <summary>
	/// These counts follow each task's current result, so a re-grade through WithResult can move a
	/// task from one count to another.
	/// </summary>
	public int PassedCount => Count(GradeStatus.Pass);
	public int FailedCount => Count(GradeStatus.Fail);
	public int ErrorCount => Count(GradeStatus.Error);

	/// <summary>One entry per skill, in package order.</summary>
	public IReadOnlyList<SkillOutcome> Skills => Tasks
		.GroupBy(t => string.IsNullOrWhiteSpace(t.Task.Skill) ? "" : t.Task.Skill)
		.Select(g => new SkillOutcome(
			g.Key,
			g.Sum(t => t.Result.Points),
			g.Sum(t => t.Result.MaxPoints),
			g.Count(t => t.Result.Status is GradeStatus.Pass),
			g.Count()))
		.ToList();

	/// <summary>Replaces the grade of one task after a re-grade.</summary>
	public ExamOutcome WithResult(TaskRef task, TaskResult result) =>
		this with { Tasks = Tasks.Select(t => t.Ref == task ? t with { Result = result } : t).ToList() };

	/// <summary>
	/// The attempt as it is submitted. The timing goes out as UTC.
	/// </summary>
	public AttemptSubmission ToSubmission(Guid attemptId, int version) => new(
		attemptId,
		Package.ExamId,
		version,
		Mode,
		Language,
		StartedAt.ToUniversalTime(),
		FinishedAt.ToUniversalTime(),
		(int)Math.Round(Duration.TotalSeconds),
		Score,
		Tasks.Select(t => new AttemptTaskSubmission(
			t.Project.ProjectId,
			t.Task.TaskId,
			t.Result.Status,
			t.Marks.Review,
			t.Marks.Complete,
			t.Marks.FeedbackFlagged,
			Truncate(t.Marks.FeedbackFlagged ? t.Marks.FeedbackNote : null))).ToList());

	/// <summary>
	/// Matches one status exactly, so each task is counted under its own status only.
	/// </summary>
	private int Count(GradeStatus status) => Tasks.Count(t => t.Result.Status == status);

	/// <summary>Trims the note and caps it at 1000 characters; null when blank.</summary>
	private static string? Truncate(string? note)
	{
		// Trimming comes before the cap so surrounding whitespace never uses up the 1000
		// characters; a null note stays null.
		var trimmed = note?.Trim();
		// A 1200-character note keeps its first 1000 characters; a note of only whitespace becomes
		// null.
		return string.IsNullOrEmpty(trimmed) ? null : trimmed.Length > AttemptTaskSubmission.MaxFeedbackNoteLength ? trimmed[..AttemptTaskSubmission.MaxFeedbackNoteLength] : trimmed;
	}
}

/// <summary>
/// The candidate's own marks on a task: done, to look at again, and a flag with an optional note
/// for the exam's authors.
/// </summary>
public sealed record TaskMarks(bool Complete, bool Review, bool FeedbackFlagged, string? FeedbackNote)
{
	/// <summary>A task nobody has marked.</summary>
	public static TaskMarks None { get; } = new(false, false, false, null);
}

/// <summary>One task at the end of the exam: where it sits, its grade and the candidate's marks.</summary>
public sealed record TaskOutcome(
	int ProjectNumber,
	ExamProject Project,
	int TaskNumber,
	ExamTask Task,
	TaskResult Result,
	TaskMarks Marks)
{
	public TaskRef Ref => new(Project.ProjectId, Task.TaskId);
}

/// <summary>One line of the per-skill breakdown; an empty skill gathers the tasks that name none.</summary>
public sealed record SkillOutcome(string Skill, int Points, int MaxPoints, int Passed, int Total);
