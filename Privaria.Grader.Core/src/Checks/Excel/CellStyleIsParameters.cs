namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the <c>cell_style_is</c> check: every cell of
/// <see cref="SheetRangeParameters.Range"/> must use the named cell style.
/// </summary>
/// <param name="Style">The required cell-style name.</param>
public sealed record CellStyleIsParameters : SheetRangeParameters
{
    /// <summary>
    /// Every object initializer must set this. Validate is inherited unchanged from the base.
    /// </summary>
    public required string Style { get; init; }
}
