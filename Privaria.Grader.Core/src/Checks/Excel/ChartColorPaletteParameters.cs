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
    /// The name is lower-cased and its hyphens dropped before lookup, so its spelling in the spec
    /// does not matter; the error shows it as written.
    /// </summary>
    public override IEnumerable<string> Validate()
        => base.Validate()
            .Concat(ChartPresets.Colors.Find(Key(Palette)) is not null
                ? []
                : [$"palette '{Palette}' is not in calibration table excel/chart-colors"]);

    /// <summary>The table key of a palette name, normalised as <see cref="ChartColorExtractor"/> stores it.</summary>
    internal static string Key(string palette) =>
        palette.Replace("-", "", StringComparison.Ordinal).ToLowerInvariant();
}
