namespace Privaria.Grader.Core.Engine;

/// <summary>
/// The result of grading one <see cref="Project"/>, consisting of one <see cref="TaskResult"/>
/// for each <see cref="Task"/> of the <see cref="Project"/>.
/// </summary>
/// <param name="ProjectId">The ID of the graded Project.</param>
/// <param name="Tasks">The sequence of TaskResults.</param>
public sealed record ProjectResult(string ProjectId, IReadOnlyList<TaskResult> Tasks)
{
    /// <summary>
    /// Sum of points of all tasks.
    /// </summary>
    public int Points => Tasks.Sum(t => t.Points);

    /// <summary>
    /// Sum of maximum points of all tasks.
    /// </summary>
    public int MaxPoints => Tasks.Sum(t => t.MaxPoints);

    /// <summary>
    /// Information whether any task has an error.
    /// </summary>
    public bool HasErrors => Tasks.Any(t => t.Status == GradeStatus.Error);
}
