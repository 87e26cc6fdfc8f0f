namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the <c>format_matches_cell</c> check: every cell
/// of <see cref="SheetRangeParameters.Range"/> must agree, on each listed
/// <see cref="FormatAspect"/>, with the cell at the same offset on
/// <see cref="SourceRange"/> of <see cref="SourceSheet"/>.
/// </summary>
/// <param name="SourceSheet">The sheet holding the source format cell, or <c>null</c> for <see cref="SheetRangeParameters.Sheet"/>.</param>
/// <param name="SourceRange">A1 address of the source format cell, top-left of a range of the same shape as <see cref="SheetRangeParameters.Range"/>.</param>
/// <param name="Aspects">Which format aspects to compare, in report order.</param>
public sealed record FormatMatchesCellParameters : SheetRangeParameters
{
    public string? SourceSheet { get; init; }

    public required string SourceRange { get; init; }

    /// <summary>
    /// Defaults to all five aspects. An explicit empty list is rejected by Validate.
    /// </summary>
    public IReadOnlyList<FormatAspect> Aspects { get; init; } =
        [FormatAspect.Font, FormatAspect.Fill, FormatAspect.Border, FormatAspect.NumberFormat, FormatAspect.Alignment];

    public override IEnumerable<string> Validate()
    {
        foreach (var error in base.Validate())
        {
            yield return error;
        }

        if (!RangeRef.TryParse(SourceRange, out var source))
        {
            yield return $"sourceRange '{SourceRange}' is not an A1 range";
        }
        else if (RangeRef.TryParse(Range, out var target)
            && (source.Rows != target.Rows || source.Columns != target.Columns))
        {
            yield return "range and sourceRange must have the same shape";
        }

        // An empty list would leave nothing to compare on any cell.
        if (Aspects.Count == 0)
        {
            yield return "aspects is empty";
        }
    }
}
