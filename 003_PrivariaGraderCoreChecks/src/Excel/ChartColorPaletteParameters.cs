using System.Collections.Generic;
using System.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Chart colour palette.</summary>
public sealed record ChartColorPaletteParameters : ChartParameters
{
    /// <summary>The preset colour palette name from the calibration table.</summary>
    /// <remarks>A name missing from the table fails validation.</remarks>
    public required string Palette { get; init; }

    /// <summary>
    /// The name is lower-cased before lookup, so its case in the spec does not matter; the error
    /// shows it as written.
    /// </summary>
    public override IEnumerable<string> Validate()
        => base.Validate()
            .Concat(ChartPresets.Colors.Find(Palette.ToLowerInvariant()) is not null
                ? []
                : [$"palette '{Palette}' is not in calibration table excel/chart-colors"]);
}
