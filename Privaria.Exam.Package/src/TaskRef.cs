namespace Privaria.Exam.Package;

/// <summary>题目的复合定位键 <c>(projectId, taskId)</c>。<c>task/@id</c> 仅在一个小项内唯一。</summary>
/// <param name="ProjectId">小项 id。</param>
/// <param name="TaskId">小项内的题目 id。</param>
public readonly record struct TaskRef(string ProjectId, string TaskId)
{
    /// <summary>返回 <c>projectId/taskId</c> 形式。</summary>
    public override string ToString() => $"{ProjectId}/{TaskId}";
}
