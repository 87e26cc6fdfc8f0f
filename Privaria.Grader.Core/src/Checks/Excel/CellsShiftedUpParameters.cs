namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the "range below a cell is shifted up" check.
/// </summary>
public sealed record CellsShiftedUpParameters : SheetRangeParameters
{
    /// <summary>Last row of the shifted block, or <c>null</c> when not given.</summary>
    public int? Through { get; init; }
}
