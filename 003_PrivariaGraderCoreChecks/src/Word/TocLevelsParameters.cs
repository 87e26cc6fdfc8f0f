namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// From defaults to level 1; To has no default and must be set.
/// </summary>
public sealed record TocLevelsParameters{ public int From { get; init; } = 1 ; public required int To { get; init; } }
