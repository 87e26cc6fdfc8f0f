namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>A cell has a hyperlink.</summary>
/// <remarks>
/// Give exactly one of location and url.
/// </remarks>
public sealed record HyperlinkParameters : IValidatableParameters
{
 /// <summary>The sheet's name.</summary>
 public required string Sheet { get; init; }

 /// <summary>The cell's reference.</summary>
 public required string Cell { get; init; }

 /// <summary>An external address the hyperlink should point to.</summary>
 public string? Url { get; init; }

 /// <summary>A location in the workbook the hyperlink should point to.</summary>
 public string? Location { get; init; }

 /// <summary>The hyperlink's tooltip, if it must have one.</summary>
 public string? Tooltip { get; init; }

 /// <summary>Whether the text and formatting must be left alone.</summary>
 public bool KeepText { get; init; } = true;

 /// <inheritdoc />
 public IEnumerable<string> Validate()
 {
  if (!CellRef.TryParse(Cell, out _))
   yield return $"cell '{Cell}' is not a cell reference";

  // True when both are null or both are set, so either case reports a problem.
  if ((Url is null) == (Location is null))
   yield return "give exactly one of url or location";
 }
}

/// <summary>
/// Cells have a single sparkline: an in-cell chart of source cells, with the right
/// kind.
/// </summary>
/// <remarks>
/// For a vertical range the source has one row per cell, for a horizontal range one
/// column per cell.
/// </remarks>
public sealed record SparklineGroupParameters : SheetRangeParameters
{
 /// <summary>The source range, sheet-qualified.</summary>
 public required string Source { get; init; }

 /// <summary>The kind of the sparklines.</summary>
 public required SparklineType Kind { get; init; }

 /// <inheritdoc />
 public override IEnumerable<string> Validate()
 {
  // Base problems come first, and the source checks still run after them.
  foreach (var problem in base.Validate()) yield return problem;

  // Reports a shape problem only when neither orientation fits. A target of A1:A5 needs a five-row
  // source, and B1:E1 needs a four-column source. A one-cell target fits a source of one row or
  // one column. Unparsed targets skip this check.
  if (!QualifiedRef.TryParse(Source, out var source))
   yield return $"source '{Source}' is not a range";
  else if (RangeRef.TryParse(Range, out var target)
   && (target.Columns != 1 || source.Range.Rows != target.Rows)
   && (target.Rows != 1 || source.Range.Columns != target.Columns))
   yield return "source must have one row per cell of a vertical range, or one column "
    + "per cell of a horizontal range";
 }
}
