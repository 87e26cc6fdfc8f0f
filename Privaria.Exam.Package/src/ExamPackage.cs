namespace Privaria.Exam.Package;

/// <summary>An examination paper: projects, tasks and the checks used to mark them.</summary>
public sealed class ExamPackage
{
    /// <summary>The maximum score a package may allocate. PRIVARIA scores are on a 0–1000 scale.</summary>
    public const int MaxScore = 1000;

    /// <summary>
    /// These defaults apply only when exam.json omits durationMinutes or passScore.
    /// </summary>
    public const int DefaultDurationMinutes = 50;
    /// <summary>
    /// 700 of the 1000-point MaxScore.
    /// </summary>
    public const int DefaultPassScore = 700;

    /// <summary>
    /// Required members make deserialisation throw a JsonException when they are absent. Load
    /// reports that as a Structure diagnostic.
    /// </summary>
    public required string ExamId { get; init; }
    public required ExamApp App { get; init; }
    public required string Version { get; init; }
    public required IReadOnlyList<string> Languages { get; init; }
    public int DurationMinutes { get; init; } = DefaultDurationMinutes;
    public int PassScore { get; init; } = DefaultPassScore;

    /// <summary>
    /// Minutes for practice mode. Null when the paper does not give one.
    /// </summary>
    public int? PracticeDurationMinutes { get; init; }

    public required IReadOnlyList<ExamProject> Projects { get; init; }

    /// <summary>All tasks in document order, paired with their host project.</summary>
    public IEnumerable<(ExamProject Project, ExamTask Task)> AllTasks() =>
        Projects.SelectMany(p => p.Tasks.Select(t => (p, t)));
}
