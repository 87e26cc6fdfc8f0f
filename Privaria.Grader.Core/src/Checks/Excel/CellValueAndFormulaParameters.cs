/*
 * Defines the parameters for spreadsheet checks that compare cell values or inspect formulas. Each
 * record's Validate yields one message per problem it finds. The two formula records add their own
 * rules after the checks inherited from SheetRangeParameters, while the cell-value record parses
 * its own range.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Nodes;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

public sealed record CellValueEqualsParameters : TextMatchOptions, IValidatableParameters
{
    public required string Sheet { get; init; }

    public required string Range { get; init; }

    /// <summary>
    /// The expected value(s): a value for a single cell, an array — one value per cell —
    /// for a range.
    /// </summary>
    public JsonNode? Expected { get; init; }

    /// <summary>
    /// Taken from the solution instead of given: points at the range whose values are
    /// expected. Give either this or Expected.
    /// </summary>
    public string? Compute { get; init; }

    public double Tolerance { get; init; }

    public IEnumerable<string> Validate()
    {
        if (!RangeRef.TryParse(Range, out var range))
        {
            yield return $"range '{Range}' is not an A1 range";
            // Stops here because the array-length check below needs the parsed cell count.
            yield break;
        }
        // Both null or both set compare equal and give the error, so exactly one must be given.
        if ((Expected is null) == (Compute is null))
            yield return "give exactly one of expected or compute";
        if (Expected is JsonArray values)
        {
            // An array needs one value per cell, so a range whose count is 4 needs four values.
            if (values.Count != range.Count)
                yield return $"expected has {values.Count} values but range {Range} has {range.Count} cells";
            // Nested arrays or objects are rejected, while JSON null elements are allowed.
            if (values.Any(v => v is not (JsonValue or null)))
                yield return "expected values must be numbers, text, true/false or null";
        }
        else if (Expected is JsonObject)
            yield return "expected must be a value or an array of values";
        if (Tolerance < 0)
            yield return "tolerance cannot be negative";
    }
}

public sealed record FormulaUsesNameParameters : SheetRangeParameters
{
    public required IReadOnlyList<string> Names { get; init; }

    public override IEnumerable<string> Validate() =>
        base.Validate().Concat(Names.Count == 0
            ? ["names must list at least one defined name"]
            : []);
}

public sealed record FormulaRefsAbsoluteParameters : SheetRangeParameters
{
    public required string Ref { get; init; }

    public bool RequireDollar { get; init; }

    /// <summary>
    /// Ref must parse and point to a single cell; a multi-cell range fails.
    /// </summary>
    public override IEnumerable<string> Validate() =>
        base.Validate().Concat(QualifiedRef.TryParse(Ref, out var r) && r.Range.IsSingleCell
            ? []
            : [$"ref '{Ref}' is not a cell reference"]);
}
