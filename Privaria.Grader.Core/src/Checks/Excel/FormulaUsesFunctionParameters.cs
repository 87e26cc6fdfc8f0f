namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Parameters for <c>formula_uses_function</c>.</summary>
public sealed record FormulaUsesFunctionParameters : SheetRangeParameters
{
    /// <summary>Function names, such as <c>VLOOKUP</c>.</summary>
    public required IReadOnlyList<string> Functions { get; init; }

    /// <inheritdoc />
    public override IEnumerable<string> Validate() =>
        base.Validate().Concat(
            Functions.Count == 0 || Functions.Any(string.IsNullOrWhiteSpace)
                ? ["functions must list function names"]
                : []);
}
