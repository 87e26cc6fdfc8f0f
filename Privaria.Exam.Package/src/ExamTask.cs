namespace Privaria.Exam.Package;

/// <summary>One question of the paper, marked by its checks.</summary>
public sealed class ExamTask
{
    /// <summary>
    /// Unique only within its project; another project may reuse it.
    /// </summary>
    public required string TaskId { get; init; }
    public required LocalizedText Prompt { get; init; }
    public string? Skill { get; init; }
    public int? Score { get; init; }
    public LocalizedText? Hint { get; init; }
    public required IReadOnlyList<CheckSpec> Checks { get; init; }
}
