namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for <see cref="CfNoneCheck"/>.
/// Sheet only: whole-sheet "no conditional formatting rules at all" check.
/// </summary>
public sealed record CfNoneParameters
{
    /// <summary>Sheet name within the artifact.</summary>
    public required string Sheet { get; init; }
}
