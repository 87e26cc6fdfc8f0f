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
	/// This is the only optional setting; a new LayoutOptions is used when none is given.
	/// </summary>
	public LayoutOptions Layout { get; init; } = new();
}
