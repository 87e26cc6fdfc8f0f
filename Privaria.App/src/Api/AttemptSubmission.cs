using System;
using System.Collections.Generic;
using Privaria.Grader.Core.Engine;

namespace Privaria.App.Api;

/// <summary>One task's outcome within an attempt upload.</summary>
/// <param name="ProjectId">The task's project id.</param>
/// <param name="MarkedForReview">Whether the candidate flagged the task for review.</param>
/// <param name="MarkedComplete">Whether the candidate marked the task complete.</param>
/// <param name="FeedbackFlagged">Anonymous feedback flag on the task.</param>
/// <param name="FeedbackNote">Optional short note (max <see cref="MaxFeedbackNoteLength"/> chars).</param>
public sealed record AttemptTaskSubmission(
    string ProjectId,
    string TaskId,
    GradeStatus Status,
    bool MarkedForReview = false,
    bool MarkedComplete = false,
    bool FeedbackFlagged = false,
    string? FeedbackNote = null)
{
    /// <summary>Maximum length of the optional feedback note.</summary>
    public const int MaxFeedbackNoteLength = 1000;
}

/// <summary>
/// One attempt uploaded by the client, with its per-task outcomes in <see cref="Tasks"/>.
/// </summary>
public sealed record AttemptSubmission(
    Guid AttemptId,
    string ExamId,
    int Version,
    AttemptMode Mode,
    string Language,
    DateTimeOffset StartedAt,
    DateTimeOffset FinishedAt,
    int DurationSeconds,
    int Score,
    IReadOnlyList<AttemptTaskSubmission> Tasks);
