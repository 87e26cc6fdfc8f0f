namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the check that no rows or columns are hidden on the listed sheet(s).
/// </summary>
public sealed record NoHiddenRowsColsParameters
{
    /// <summary>Sheets to check.</summary>
    public IReadOnlyList<string>? Sheets { get; init; }
}
