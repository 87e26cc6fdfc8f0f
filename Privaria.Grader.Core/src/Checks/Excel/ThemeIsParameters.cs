namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the "is the workbook theme applied" check.
/// </summary>
public sealed record ThemeIsParameters
{
    /// <summary>Expected theme name.</summary>
    public required string Name { get; init; }
}
