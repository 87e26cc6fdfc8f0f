using System.Collections.Generic;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for the <c>column_width_equals</c> check.
/// </summary>
public sealed record ColumnWidthEqualsParameters : IValidatableParameters
{
    /// <summary>
    /// The worksheet that must carry those widths.
    /// </summary>
    public required string Sheet { get; init; }

    /// <summary>
    /// A single column (<c>D</c>) or a run of columns (<c>B:G</c>) that must all be this wide.
    /// </summary>
    public required string Columns { get; init; }

    /// <summary>
    /// The width, in characters.
    /// </summary>
    public required double Width { get; init; }

    /// <summary>
    /// How far a width may miss <see cref="Width"/> before it fails, in the same characters.
    /// </summary>
    public double Tolerance { get; init; } = ColumnWidthMatcher.DefaultTolerance;

    /// <inheritdoc />
    public IEnumerable<string> Validate()
    {
        // Only a whole-column reference passes: the parsed range must run from row 1 to 1048576,
        // the last worksheet row, so a bounded range such as B2:G10 is rejected.
        if (!RangeRef.TryParse(Columns, out var columns, true) || columns.Start.Row != 1 || columns.End.Row != CellRef.MaxRows)
        {
            yield return $"columns '{Columns}' must be a column or column range such as H or B:G";
        }

        // Zero is rejected and 255 allowed; a negative tolerance yields this same message, so it
        // also names the width rule.
        if (Width is <= 0 or > 255 || Tolerance < 0)
        {
            yield return "width must be between 0 and 255 characters and tolerance not negative";
        }
    }
}
