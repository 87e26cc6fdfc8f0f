namespace Privaria.Exam.Package;

/// <summary>一次满分方案计算的结果。</summary>
/// <param name="Scores">成功时：每道题的整数满分，键为所有 task。</param>
/// <param name="Error">失败时：可读的错误原因；成功时为 <see langword="null"/>。</param>
public sealed record ScoreAllocation(
    IReadOnlyDictionary<TaskRef, int> Scores,
    string? Error)
{
    /// <summary>计算是否成功。</summary>
    public bool Succeeded => Error is null;

    /// <summary>
    /// Failure carries an empty score map; Succeeded turns false only through the non-null error.
    /// </summary>
    internal static ScoreAllocation Failed(string error)
        => new(new Dictionary<TaskRef, int>(), error);
}
