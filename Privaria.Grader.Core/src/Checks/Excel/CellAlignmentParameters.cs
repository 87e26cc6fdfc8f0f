namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the <c>cell_alignment</c> check: the chosen
/// alignment settings must be present on <see cref="SheetRangeParameters.Range"/>.
/// At least one of <see cref="Horizontal"/> / <see cref="Vertical"/> / <see cref="Indent"/>
/// / <see cref="Wrap"/> must be given.
/// </summary>
/// <param name="Horizontal">The required horizontal alignment, or <c>null</c> not to check it.</param>
/// <param name="Vertical">The required vertical alignment, or <c>null</c> not to check it.</param>
/// <param name="Indent">The required indent level, or <c>null</c> not to check it.</param>
/// <param name="Wrap">The required wrap-text setting, or <c>null</c> not to check it.</param>
public sealed record CellAlignmentParameters : SheetRangeParameters
{
    public string? Horizontal { get; init; }

    public string? Vertical { get; init; }

    public int? Indent { get; init; }

    public bool? Wrap { get; init; }

    public override IEnumerable<string> Validate()
    {
        // Base errors come first, so problems with the sheet and range are listed before alignment
        // ones.
        foreach (var error in base.Validate())
        {
            yield return error;
        }

        // Only null means unchecked: an Indent of 0 or a Wrap of false still counts as a setting
        // to check.
        if (Horizontal is null && Vertical is null && Indent is null && Wrap is null)
        {
            yield return "give at least one of horizontal, vertical, indent, wrap";
        }
    }
}
