using System.Collections.Generic;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for <see cref="CfCellIsPresetCheck"/>.
/// A cellIs rule whose operator and formula match (Operator, Values) AND whose
/// dxf resolves to Preset's full formatting bag. Preset is the normalised canonical
/// key, e.g. "red-bold"; registry in the excel/cf-presets calibration table.
/// </summary>
public sealed record CfCellIsPresetParameters : SheetRangeParameters
{
    /// <summary>cellIs operator to match.</summary>
    public required CfOperator Operator { get; init; }

    /// <summary>Formula values; count must match the operator (Between/NotBetween take two).</summary>
    public required IReadOnlyList<string> Values { get; init; }

    /// <summary>Preset key (normalised canonical: lower-case, hyphenated), e.g. "red-bold". Resolved via the CF preset table.</summary>
    public required string Preset { get; init; }

    /// <summary>Calibration shape checks.</summary>
    public override IEnumerable<string> Validate()
    {
        // Base shape errors are reported first; as an iterator, nothing here runs until the caller
        // enumerates.
        foreach (var error in base.Validate())
            yield return error;

        // Between and NotBetween take a lower and upper bound; every other operator takes one. For
        // example, Between with only "10" yields "operator Between takes 2 value(s)".
        var expected = Operator is CfOperator.Between or CfOperator.NotBetween ? 2 : 1;
        // Extra values fail as well as missing ones, and an empty list fails for every operator.
        if (Values.Count != expected)
            yield return $"operator {Operator} takes {expected} value(s)";

        // Fail fast at compile if preset is not in the table.
        if (ConditionalFormats.Presets.Find(Preset) is null)
            yield return $"preset '{Preset}' is not in calibration table excel/cf-presets";
    }
}
