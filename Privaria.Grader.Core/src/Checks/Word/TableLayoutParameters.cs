/*
 * Parameter records for table layout checks; the width and spacing records validate their length
 * strings through WordLengths.Validate, while the merged-cells and distributed-rows records carry
 * no validation.
 */
namespace Privaria.Grader.Core.Checks.Word;

public sealed record TableColumnWidthParameters : IValidatableParameters
{
    public TableLocator          Table { get; init; }
    public required string       Width { get; init; }
    /// <summary>
    /// When omitted, Tolerance defaults to "0.02in".
    /// </summary>
    public string?               Tolerance { get; init; } = "0.02in";

    /// <summary>
    /// Width errors are listed before tolerance errors.
    /// </summary>
    public IEnumerable<string> Validate() =>
        WordLengths.Validate(Width, "width").Concat(WordLengths.Validate(Tolerance, "tolerance"));
}

public sealed record TableCellSpacingParameters : IValidatableParameters
{
    /// <summary>
    /// Only this record lets Table be null.
    /// </summary>
    public TableLocator?         Table { get; init; }
    public required string       Spacing { get; init; }

    public IEnumerable<string> Validate() => WordLengths.Validate(Spacing, "spacing");
}

public sealed record TableCellsMergedParameters
{
    public TableLocator          Table { get; init; }
    /// <summary>
    /// When omitted, Row defaults to 1.
    /// </summary>
    public int                   Row   { get; init; } = 1;
}

public sealed record TableRowsDistributedParameters
{
    public TableLocator Table { get; init; }
}
