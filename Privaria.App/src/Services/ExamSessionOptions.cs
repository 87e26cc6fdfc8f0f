using Privaria.App.Api;
using Privaria.Office.Windows.Win32;

namespace Privaria.App.Services;

/// <summary>The settings an exam session starts with.</summary>
public sealed record ExamSessionOptions
{
	public required Guid AttemptId { get; init; }

	public required int Version { get; init; }

	public required AttemptMode Mode { get; init; }

	public required string Language { get; init; }

	public required string SessionDir { get; init; }

	/// <summary>
	/// The signed-in user the attempt belongs to, taken at the start, so the result is queued for
	/// them even when the sign-in has ended by the time the attempt is finished.
	/// </summary>
	public string? UserId { get; init; }

	/// <summary>
	/// Optional; a new LayoutOptions is used when none is given.
	/// </summary>
	public LayoutOptions Layout { get; init; } = new();
}
