using Privaria.Grader.Core.Engine;

namespace Privaria.App.Api;

/// <summary>One graded task of an attempt.</summary>
/// <param name="ProjectId">The task's project id.</param>
/// <param name="TaskId">The task's id.</param>
/// <param name="Status">The task's grade status.</param>
/// <param name="Score">The task's earned score.</param>
public sealed record AttemptTask(
    string ProjectId,
    string TaskId,
    GradeStatus Status,
    int Score);
