namespace Privaria.Grader.Core.Engine;

using Privaria.Grader.Core.Live;

/// <summary>
/// Everything a checker needs to grade one exercise. Produced by the runtime from the mounted
/// exam and the student's saved files.
///
/// WorkFiles are the student's working copies. StartFiles are the original copies of the
/// exercise files; empty when none are supplied.
/// </summary>
public sealed record GradingInput
{
    public required IReadOnlyList<string> WorkFiles { get; init; }
    /// <summary>
    /// Defaults to an empty array rather than null, so checkers can iterate it without a null test.
    /// </summary>
    public IReadOnlyList<string> StartFiles { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Directory the checker writes per-run artifacts into (e.g. the value stream of a
    /// sortfiles task, for the diff view). Empty string when no artifacts are wanted or
    /// possible - the checker still returns its verdict, it just drops the artifact.
    /// </summary>
    public required string OutputDir { get; init; }
    public IReadOnlyList<string> Resources { get; init; } = Array.Empty<string>();
    public LiveSnapshot? LiveSnapshot { get; init; }
}

/// <summary>
/// One verify_* call: a single named check with its own verdict.
/// </summary>
public sealed record CheckResult(
    GradeStatus Status,
    string Message,
    string? Expected = null,
    string? Actual = null)
{
    /// <summary>
    /// None of the factories set Type, so it stays empty until a caller supplies it through an
    /// initializer or a with-expression.
    /// </summary>
    public string Type { get; init; } = "";

    public static CheckResult Pass(string message, string? expected = null, string? actual = null)
        => new(GradeStatus.Pass, message, expected, actual);

    public static CheckResult Fail(string message, string? expected = null, string? actual = null)
        => new(GradeStatus.Fail, message, expected, actual);

    public static CheckResult Error(string message) => new(GradeStatus.Error, message);

    /// <summary>
    /// Expected and actual go through on either outcome, so a passing check still records the
    /// values it compared.
    /// </summary>
    public static CheckResult From(bool passed, string passMessage, string failMessage,
        string? expected = null, string? actual = null)
        => passed ? Pass(passMessage, expected, actual) : Fail(failMessage, expected, actual);
}

/// <summary>
/// The verdict for one task.json 'verification' entry, with its 'sub_items' checks flattened in.
/// </summary>
public sealed record TaskResult(
    string TaskId,
    GradeStatus Status,
    IReadOnlyList<CheckResult> Checks,
    int MaxPoints)
{
    /// <summary>Earned points: all of MaxPoints on Pass, otherwise none.</summary>
    public int Points => Status == GradeStatus.Pass ? MaxPoints : 0;

    /// <summary>
    /// Fold a sequence of per-check verdicts into one: an empty sequence or any Error gives
    /// Error, then Fail, else Pass.
    /// </summary>
    public static GradeStatus Combine(IEnumerable<GradeStatus> checks)
    {
        // Materialised once because the count and both Contains calls each walk the sequence; a
        // lazy query would otherwise run up to three times.
        var all = checks.ToList();
        if (all.Count == 0 || all.Contains(GradeStatus.Error)) return GradeStatus.Error;
        return all.Contains(GradeStatus.Fail) ? GradeStatus.Fail : GradeStatus.Pass;
    }
}
