using System.Text.Json.Nodes;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// The range-values check's parameters: <c>sheet</c>, <c>range</c>, the expected <c>values</c> as a
/// row-major list of rows, a numeric <c>tolerance</c>, and the shared text-matching options.
/// </summary>
public sealed record RangeValuesEqualParameters : TextMatchOptions, IValidatableParameters
{
    public required string Sheet { get; init; }

    public required string Range { get; init; }

    /// <summary>One list per row of the range, one value per cell; null means an empty cell.</summary>
    public required IReadOnlyList<IReadOnlyList<JsonNode?>> Values { get; init; }

    public double Tolerance { get; init; }

    /// <summary>The values in the order the range's cells are read: row by row.</summary>
    public static IEnumerable<JsonNode?> Flatten(IReadOnlyList<IReadOnlyList<JsonNode?>> values) =>
        values.SelectMany(row => row);

    public IEnumerable<string> Validate()
    {
        if (!RangeRef.TryParse(Range, out var range))
        {
            yield return $"range '{Range}' is not an A1 range";
            yield break;
        }
        // Every cell needs its value, so the matrix must have the range's shape.
        if (Values.Count != range.Rows || Values.Any(row => row.Count != range.Columns))
            yield return $"values must be {range.Rows} rows of {range.Columns} values for range {Range}";
        if (Values.Any(row => row.Any(v => v is not (JsonValue or null))))
            yield return "values must be numbers, text, true/false or null";
        if (Tolerance < 0)
            yield return "tolerance cannot be negative";
    }
}
