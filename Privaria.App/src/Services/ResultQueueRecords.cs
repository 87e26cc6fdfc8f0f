using Privaria.App.Api;

namespace Privaria.App.Services;

/// <summary>One finished attempt waiting to be uploaded.</summary>
public sealed record QueuedAttempt(string UserId, DateTimeOffset QueuedAt, AttemptSubmission Submission);

/// <summary>The outcome of one pass over the queue.</summary>
public sealed record FlushResult(int Sent, int Rejected, int Remaining, ApiException? LastError);
