namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>One totalled column: the column and the aggregating function to expect.</summary>
public sealed record TotalColumn
{
    /// <summary>Column the total applies to.</summary>
    public required string Column { get; init; }

    /// <summary>Expected totals function; defaults to "sum".</summary>
    public string Function { get; init; } = "sum";
}
