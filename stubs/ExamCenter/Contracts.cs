/*
 * Records for the request and response bodies. Responses nest UserInfo, ExamSummary, AttemptTask
 * and ErrorDetail inside TokenResponse, ExamList, Attempt and ErrorBody, and AttemptSubmission
 * carries its tasks as AttemptTaskSubmission items.
 */
namespace ExamCenter;

// The JSON the program sends and receives under api/v1 (camelCase on the wire). Requests are read
// with every member optional, so a missing member is answered with a validation error, not a crash.

public sealed record LoginRequest(string? Username, string? Password);

public sealed record RefreshRequest(string? RefreshToken);

public sealed record VersionRequest(int? Version);

public sealed record UserInfo(string Id, string Username, string? DisplayName);

public sealed record TokenResponse(
    string TokenType,
    string AccessToken,
    int ExpiresIn,
    string RefreshToken,
    DateTimeOffset RefreshTokenExpiresAt,
    UserInfo User);

public sealed record ExamSummary(
    string ExamId,
    string App,
    string Title,
    string OfficeVersion,
    int Version,
    long Size,
    string Sha256,
    IReadOnlyList<string> Languages,
    int DurationMinutes,
    int? PracticeDurationMinutes,
    int PassScore,
    DateTimeOffset? AssignedUntil);

public sealed record ExamList(IReadOnlyList<ExamSummary> Exams);

public sealed record DownloadLink(string ExamId, int Version, string Url, DateTimeOffset ExpiresAt, string Sha256, long Size);

public sealed record ContentKey(string ExamId, int Version, string Algorithm, string Key);

public sealed record AttemptTaskSubmission(
    string? ProjectId,
    string? TaskId,
    string? Status,
    bool MarkedForReview = false,
    bool MarkedComplete = false,
    bool FeedbackFlagged = false,
    string? FeedbackNote = null);

public sealed record AttemptSubmission(
    Guid? AttemptId,
    string? ExamId,
    int? Version,
    string? Mode,
    string? Language,
    DateTimeOffset? StartedAt,
    DateTimeOffset? FinishedAt,
    int? DurationSeconds,
    int? Score,
    IReadOnlyList<AttemptTaskSubmission>? Tasks);

public sealed record AttemptTask(string ProjectId, string TaskId, string Status, int Score);

public sealed record Attempt(
    Guid AttemptId,
    string ExamId,
    string ExamTitle,
    int Version,
    string Mode,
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

public sealed record AttemptList(IReadOnlyList<Attempt> Attempts);

public sealed record ErrorBody(ErrorDetail Error);

public sealed record ErrorDetail(string Code, string Message);
