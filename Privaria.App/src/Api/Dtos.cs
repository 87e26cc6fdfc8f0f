using System.Text.Json.Serialization;

namespace Privaria.App.Api;

/// <summary>
/// A graded attempt — the exam's title, the task set, the score and the pass
/// verdict. One entry of <see cref="AttemptList"/>.
/// </summary>
public sealed record Attempt(
    Guid AttemptId,
    string ExamId,
    string ExamTitle,
    int Version,
    AttemptMode Mode,
    string Language,
    DateTimeOffset StartedAt,
    DateTimeOffset FinishedAt,
    int DurationSeconds,
    int Score,
    int MaxScore,
    int PassScore,
    bool Passed,
    bool Anomaly,
    DateTimeOffset ReceivedAt,
    IReadOnlyList<AttemptTask> Tasks);

/// <summary>A list of graded attempts.</summary>
public sealed record AttemptList(IReadOnlyList<Attempt> Attempts);
