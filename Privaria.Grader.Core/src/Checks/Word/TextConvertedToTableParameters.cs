namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// The table is found by its first cell. An explicit Rows wins over the start file's line count.
/// </summary>
public sealed record TextConvertedToTableParameters : IValidatableParameters
{
    public required string FirstCell { get; init; }

    public required int Cols { get; init; }

    public int? Rows { get; init; }

    public IEnumerable<string> Validate()
    {
        if (Cols < 1) yield return "cols must be at least 1";
        if (Rows is < 1) yield return "rows must be at least 1";
    }
}
